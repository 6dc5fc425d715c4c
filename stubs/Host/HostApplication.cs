// Stand-in for the host application itself: what it does for a plug-in (load it, initialize it, create its services,
// devices and sub tasks, save and stop the project). It only drives the plug-in's code; it is not a host.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Cognex.Designer.Core.Project;
using Cognex.Designer.Devices;
using Cognex.Designer.Sequences.Internal;
using Cognex.ServiceLocator;

namespace Cognex.Designer.Core.Internal
{
    public class HostApplication
    {
        private readonly List<ProjectComponentContainerService> _services = new List<ProjectComponentContainerService>();

        /// <summary>A new host session on a project folder: empty register, tags and locator.</summary>
        public HostApplication(string projectFolder)
        {
            Host.Reset();
            Locator.Reset();
            ProjectSource = new ProjectSource(projectFolder);
            Locator.Current.Register<IProjectSource>(ProjectSource);
            Locator.Current.Register<IProjectOverrideConfiguration>(ProjectSource);
            Locator.Current.Register<IRegister>(Host.Register);
            Locator.Current.Register(new Devices.Internal.DeviceService());
        }

        public ProjectSource ProjectSource { get; }

        /// <summary>Builds a component as the host does: through its widest public constructor, each parameter taken from the locator.</summary>
        public static T Create<T>() => (T)Create(typeof(T));

        public static object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
                return Activator.CreateInstance(type, true);
            return constructor.Invoke(constructor.GetParameters().Select(p => Locator.Current.GetInstanceOrDefault(p.ParameterType)).ToArray());
        }

        /// <summary>Runs every initialization class of the plug-in assemblies and takes their value converters; returns "type: result" lines.</summary>
        public IList<string> LoadPlugins(params Assembly[] assemblies)
        {
            var results = new List<string>();
            foreach (var type in assemblies.SelectMany(LoadableTypes).Where(t => !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null))
            {
                if (typeof(TypeConverter).IsAssignableFrom(type))
                    PinValueConverters.Add((TypeConverter)Activator.CreateInstance(type, true));
                else if (typeof(IInitialization).IsAssignableFrom(type))
                    results.Add(type.FullName + ": " + ((IInitialization)Activator.CreateInstance(type, true)).Initialize());
            }
            return results;
        }

        /// <summary>The types of a plug-in assembly that load here: a type whose WPF base (or member type) is missing does not.</summary>
        public static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t =>
            {
                try
                {
                    const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                    // Asking whether the type is assignable to another makes the runtime load its fields' types.
                    return t.GetFields(all) != null && t.GetMethods(all) != null && t.GetProperties(all) != null && !typeof(Missing).IsAssignableFrom(t);
                }
                catch (Exception e) when (e is TypeLoadException || e is System.IO.FileNotFoundException)
                {
                    return false;
                }
            }).ToArray();
        }

        /// <summary>Creates a project service, registers it under its service name and in the locator.</summary>
        public T CreateService<T>() where T : ProjectComponentContainerService
        {
            var service = Create<T>();
            Host.Register.RegisterComponent(service, service.ServiceName, null);
            Locator.Current.Register(typeof(T), service);
            _services.Add(service);
            return service;
        }

        /// <summary>Registers a device under "Devices.&lt;name&gt;".</summary>
        public T AddDevice<T>(T device, string name) where T : Device
        {
            device.Name = name;
            device.Adding();
            Host.Register.RegisterComponent(device, "Devices." + name, null);
            device.Added();
            return device;
        }

        /// <summary>Adds a sub task to the project: initialization, registration, then the register-complete call.</summary>
        public T AddSubTask<T>(T subTask, string name) where T : SubTask
        {
            subTask.Name = name;
            subTask.CompleteInitialization();
            ((INotifyProjectComponent)subTask).Adding();
            Host.Register.RegisterComponent(subTask, name, null);
            subTask.HostRegisterComplete();
            ((INotifyProjectComponent)subTask).Added();
            return subTask;
        }

        /// <summary>Adds a block to the project outside any sub task.</summary>
        public T AddBlock<T>(T block, string name) where T : Sequences.Block
        {
            block.Name = name;
            block.Adding();
            Host.Register.RegisterComponent(block, name, null);
            block.HostCompleteLoading();
            block.HostRegisterComplete();
            block.Added();
            return block;
        }

        public void RemoveBlock(Sequences.Block block)
        {
            ((INotifyProjectComponent)block).Removing();
            Host.Register.UnregisterComponent(block);
            ((INotifyProjectComponent)block).Removed();
        }

        public void RemoveSubTask(SubTask subTask)
        {
            ((INotifyProjectComponent)subTask).Removing();
            Host.Register.UnregisterComponent(subTask);
            ((INotifyProjectComponent)subTask).Removed();
        }

        public void Save() => ProjectSource.Save();

        public void Stop()
        {
            foreach (var service in _services)
                service.Stop();
        }
    }
}

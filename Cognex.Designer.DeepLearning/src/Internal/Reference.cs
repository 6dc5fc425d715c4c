/*
 * Adapts the core Reference class to the IReference interface. Explicit interface members forward
 * the address, the source and the Connected, Disconnected and NameChanged events to the base
 * members.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Core.ObjectModel.Internal;

namespace Cognex.Designer.DeepLearning.Internal
{
    public class Reference<T> : Cognex.Designer.Core.Reference<T>, IReference<T>
    {
        /// <summary>
        /// The base gets a null argument. Callers set Address afterwards, as
        /// RuntimeDeviceReferenceService does.
        /// </summary>
        public Reference() : base(null) { }

        string IReference<T>.Address
        {
            get => base.Address;
            set => base.Address = value;
        }

        T IReference<T>.Source => base.Source;

        event System.EventHandler IReference<T>.Connected
        {
            add { Connected += value; }
            remove { Connected -= value; }
        }

        event System.EventHandler IReference<T>.Disconnected
        {
            add { Disconnected += value; }
            remove { Disconnected -= value; }
        }

        event System.EventHandler<NameChangedEventArgs> IReference<T>.NameChanged
        {
            add { NameChanged += value; }
            remove { NameChanged -= value; }
        }
    }
}

/*
 * Describes a remote device by its server address, name, status, and library and wrapper versions.
 */
namespace Cognex.Designer.DeepLearning.Internal.Devices
{
   public interface IRemoteDevice
   {
      string ServerAddress { get; set; }
      string LibraryVersion { get; set; }
      string Status { get; set; }
      string WrapperVersion { get; set; }
      string Name { get; set; }
   }
}

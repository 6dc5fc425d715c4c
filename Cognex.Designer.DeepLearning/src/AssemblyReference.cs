/*
 * Exposes the assembly containing this code through one static field that is read once.
 */
namespace Cognex.Designer.DeepLearning
{
    public static class AssemblyReference
    {
        public static readonly System.Reflection.Assembly Get = System.Reflection.Assembly.GetExecutingAssembly();
    }
}

/*
 * Tags a block class with the ViDi tool type that its tool is created with.
 */
using System;
using ViDi2;

namespace Cognex.Designer.DeepLearning
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ToolTypeAttribute : Attribute
    {
        public ToolTypeAttribute(ToolType toolType)
        {
            this.ToolType = toolType;
        }

        public ToolType ToolType { get; private set; }
    }
}

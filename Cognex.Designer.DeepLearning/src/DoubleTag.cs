/*
 * Exposes a double as a read-only tag: UpdateDoubleValue stores the number and raises the base
 * value-change notification, GetTagValue returns the stored number, and any write through
 * SetTagValue throws ReadOnlyException with a resource message.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Core.Tags.Internal;
using System;
using System.Data;

namespace Cognex.Designer.DeepLearning
{
    public class DoubleTag : Tag
    {
        public DoubleTag(IApplicationComponent owner) : base(owner)
        {
        }

        double _doubleValue;
        public void UpdateDoubleValue(double newValue)
        {
            _doubleValue = newValue;
            base.RaiseValueChange(newValue);
        }

        protected override Type GetDataType()
        {
            return typeof(double);
        }

        protected override bool GetIsConnected()
        {
            // Always reports connected; no connection state is tracked.
            return true;
        }

        protected override bool GetIsReadOnly()
        {
            return true;
        }

        protected override object GetTagValue()
        {
            return _doubleValue;
        }

        protected override void SetTagValue(object value)
        {
            throw new ReadOnlyException(Properties.Resources.TagIsReadOnly);
        }
    }
}

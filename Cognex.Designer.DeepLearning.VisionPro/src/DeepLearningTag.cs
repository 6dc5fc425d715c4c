/*
 * Holds the latest VisionPro record as a read-only tag that always reports itself as connected.
 * UpdateRecordValue stores the record before raising the change, so listeners that read the value
 * back get the new record. Any attempt to set the value throws ReadOnlyException.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Core.Tags.Internal;
using Cognex.VisionPro;
using System;
using System.Data;
using Cognex.Designer.DeepLearning.VisionPro.Properties;

namespace Cognex.Designer.DeepLearning.VisionPro
{
  public class DeepLearningTag : Tag
  {
    private ICogRecord _currentRecord;

    public DeepLearningTag(IApplicationComponent owner) : base(owner)
    {
    }

    public void UpdateRecordValue(ICogRecord newValue)
    {
      _currentRecord = newValue;
      RaiseValueChange(newValue);
    }

    protected override Type GetDataType()
    {
      return typeof(ICogRecord);
    }

    protected override bool GetIsConnected() => true;

    protected override bool GetIsReadOnly() => true;

    protected override object GetTagValue()
    {
      return _currentRecord;
    }

    protected override void SetTagValue(object value)
    {
      throw new ReadOnlyException(Resources.TagIsReadOnly);
    }
  }
}

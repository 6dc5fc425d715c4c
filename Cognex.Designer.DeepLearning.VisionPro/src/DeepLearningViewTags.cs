using Cognex.VisionPro;
using Cognex.Designer.Core;
using static Cognex.Designer.Core.Internal.Host;
using Cognex.Designer.Core.Tags;
using Cognex.Designer.Core.Tags.Internal;
using Cognex.Designer.Sequences;
using ViDi2.VisionPro.Records;
using Cognex.Designer.DeepLearning.VisionPro.Properties;
using Cognex.Designer.DeepLearning;

namespace Cognex.Designer.DeepLearning.VisionPro
{
 /// <summary>
 /// Provides tags for individual views within Vidi Blocks capable of features
 /// </summary>
 public class DeepLearningViewTags
 {
  /// <summary>
  /// The view name prefixes every registered tag name, so "Top" with Resources.PanX registers as
  /// "Top.&lt;PanX text&gt;".
  /// </summary>
  private string _viewName;
  private DeepLearningBlockBase _owner;

  /// <summary>
  /// Each tag is created and registered on first access only, so a view registers just the tags
  /// something has asked for.
  /// </summary>
  private DeepLearningTag _recordTag;
  private DoubleTag _panXTag;
  private DoubleTag _panYTag;
  private DoubleTag _widthTag;
  private DoubleTag _heightTag;

  /// <summary>
  /// Constructs a new ViDi2 Vision Tool view with the specified name
  /// </summary>
  /// <param name="viewName">Name used to prepend the tags</param>
  /// <param name="owner">Block which will own these tags</param>
  public DeepLearningViewTags(string viewName, DeepLearningBlockBase owner)
  {
   _viewName = viewName;
   _owner = owner;
  }

  /// <summary>
  /// Gets Record tag that contains a ViDi2 VisionPro record for display
  /// </summary>
  public DeepLearningTag RecordTag
  {
   get
   {
    // Lazy creation means the null-conditional calls in UpdateTags always create the tag; they
    // never skip it.
    if (_recordTag == null)
    {
     _recordTag = new DeepLearningTag(_owner);
     RegisterTag(_recordTag, Resources.Record);
    }

    return _recordTag;
   }
  }

  /// <summary>
  /// Gets Pan X tag that contains the image reposition X needed to display ROI at widthsize percentage
  /// </summary>
  public DoubleTag PanXTag
  {
   get
   {
    if (_panXTag == null)
    {
     _panXTag = new DoubleTag(_owner);
     RegisterTag(_panXTag, Resources.PanX);
    }

    return _panXTag;
   }
  }

  /// <summary>
  /// Gets Pan Y tag that contains the image reposition Y needed to display ROI at widthsize percentage
  /// </summary>
  public DoubleTag PanYTag
  {
   get
   {
    if (_panYTag == null)
    {
     _panYTag = new DoubleTag(_owner);
     RegisterTag(_panYTag, Resources.PanY);
    }

    return _panYTag;
   }
  }

  /// <summary>
  /// Gets Width tag that contains the ROI word size in pixels.
  /// </summary>
  public DoubleTag WidthTag
  {
   get
   {
    if (_widthTag == null)
    {
     _widthTag = new DoubleTag(_owner);
     RegisterTag(_widthTag, Resources.Width);
    }

    return _widthTag;
   }
  }

  /// <summary>
  /// Gets Height tag that contains the ROI wordsize in pixels.
  /// </summary>
  public DoubleTag HeightTag
  {
   get
   {
    if (_heightTag == null)
    {
     _heightTag = new DoubleTag(_owner);
     RegisterTag(_heightTag, Resources.Height);
    }

    return _heightTag;
   }
  }

  /// <summary>
  /// Gets a value indicating whether the results of the owning tool have been cleared
  /// </summary>
  public bool Cleared { get; private set; }

  /// <summary>
  /// Updates all tags to correspond to specified view region and transformed results
  /// </summary>
  /// <param name="masterRecord">Unprocessed record containing subrecords</param>
  /// <param name="fullImage">Image this record corresponds to</param>
  /// <param name="viewRegion">Region being looked at on screen</param>
  /// <param name="transform">Transform that was used to transform the image to the crop cell</param>
  public void UpdateTags(ICogRecord masterRecord, ICogImage fullImage, CogRectangleAffine viewRegion, IAffineTransform transform)
  {
   CogRectangleAffine affine = new CogRectangleAffine();
   var selectedSpaceName = fullImage.SelectedSpaceName;
   // Switching to the root space "#" makes Width and Height and the centering rectangle pixel
   // based; the caller's space is restored right after the transform.
   fullImage.SelectedSpaceName = "#";
   // The rectangle covers the whole image, centered at half width and height, and takes the view's
   // rotation and skew so the transformed image lines up with the view region.
   affine.SetCenterLengthsRotationSkew(fullImage.Width / 2.0, fullImage.Height / 2.0, fullImage.Width, fullImage.Height, viewRegion.Rotation, viewRegion.Skew);

   // Calculate the transform
   var transformedImage = transform.Transform(fullImage, affine);

   fullImage.SelectedSpaceName = selectedSpaceName;
   transformedImage.SelectedSpaceName = selectedSpaceName;

   // The display record gets the cropped image, titled "<block name> - <view name>", and reuses
   // the master record's subrecords unchanged.
   var recordToDisplay = new ViDi2.VisionPro.Records.Record(transformedImage, _owner.Name + " - " + _viewName);
   foreach (ICogRecord subRecord in masterRecord.SubRecords)
   {
    recordToDisplay.SubRecords.Add(subRecord);
   }

   RecordTag?.UpdateRecordValue(recordToDisplay);
   UpdatePanTags(transformedImage, viewRegion);
   WidthTag?.UpdateDoubleValue(viewRegion.SideXLength);
   HeightTag?.UpdateDoubleValue(viewRegion.SideYLength);
   // Set only after every tag is written, so an exception part way leaves Cleared as it was.
   Cleared = false;
  }

  private void UpdatePanTags(ICogImage transformedImage, CogRectangleAffine viewRegion)
  {
   // The view center is mapped into the transformed image's pixels, and the pan is the offset from
   // the image center. For a 1000 by 800 image and a center mapped to (300, 500), PanX is 200 and
   // PanY is -100.
   var pixelFromRootTransform = transformedImage.PixelFromRootTransform;
   var imageCenterX = transformedImage.Width / 2.0;
   var imageCenterY = transformedImage.Height / 2.0;
   double viewCenterX, viewCenterY;
   pixelFromRootTransform.MapPoint(viewRegion.CenterX, viewRegion.CenterY, out viewCenterX, out viewCenterY);
   PanXTag?.UpdateDoubleValue(imageCenterX - viewCenterX);
   PanYTag?.UpdateDoubleValue(imageCenterY - viewCenterY);
  }

  /// <summary>
  /// Sets all tags to default/empty values
  /// </summary>
  public void ClearTags()
  {
   // Only the record is reset to an empty record; pan, width and height keep their last values.
   RecordTag?.UpdateRecordValue(new ViDi2.VisionPro.Records.Record(null, null));
   Cleared = true;
  }

  private void RegisterTag(Tag tag, string name)
  {
   // Registration must come before adding to Tags so the tag carries its qualified name and owner
   // when it is published.
   Register.RegisterComponent(tag, _viewName + "." + name, _owner);
   Tags.AddTag(tag);
  }
 }
}

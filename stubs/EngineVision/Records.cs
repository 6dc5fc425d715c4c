// Stand-in for the engine library's vision bridge: result records. A tool record holds the image and one
// ViewRecord per view of the marking (content: the view's rectangle in image pixels); under each view, blue
// records add "Feature<i>" (feature rectangle) and "Match<i>" (the match's feature string) records. With a
// heatmap, a "Heatmap" record holds an image of the source's gray values inside the views (0 elsewhere).
// The graphics visibility flags are kept on the record for a viewer to honour.
using System;
using System.Linq;
using Cognex.VisionPro;
using ViDi2.VisionPro.Records;

namespace ViDi2.VisionPro.Records
{
    /// <summary>A record of an image (content) under a name (record key).</summary>
    public class Record : CogRecord
    {
        /// <param name="image">An ICogImage (kept as is), an engine image (its vision-library image), or null.</param>
        public Record(object image, string name) : base(name, ToContent(image)) { }

        private static ICogImage ToContent(object image)
        {
            switch (image)
            {
                case null: return null;
                case ICogImage cog: return cog;
                case IImage engineImage: return engineImage.ToCogImage();
                default: throw new InvalidArgumentException($"A record holds an image, not a {image.GetType().Name}.");
            }
        }
    }

    public interface IToolRecord : ICogRecord
    {
        /// <summary>The marking shown (null when the tool gave none of the record's kind).</summary>
        IMarking Marking { get; }
    }

    /// <summary>One view of a marking; its content is the view's rectangle in image pixels.</summary>
    public class ViewRecord : CogRecord
    {
        public ViewRecord(IView view, int index) : base("View" + index, RectangleOf(view.Pose, view.Size.Width, view.Size.Height))
        {
            View = view;
        }

        public IView View { get; }

        /// <summary>The rectangle of w x h view units centred at the pose's origin, along the pose's axes.</summary>
        internal static CogRectangleAffine RectangleOf(Pose p, double w, double h)
        {
            var rotation = Math.Atan2(p.M21, p.M11);
            var skew = Math.Atan2(p.M22, p.M12) - rotation - Math.PI / 2;
            skew = Math.Atan2(Math.Sin(skew), Math.Cos(skew));
            var rect = new CogRectangleAffine();
            rect.SetCenterLengthsRotationSkew(p.OffsetX, p.OffsetY, w * Math.Sqrt(p.M11 * p.M11 + p.M21 * p.M21), h * Math.Sqrt(p.M12 * p.M12 + p.M22 * p.M22), rotation, skew);
            return rect;
        }
    }
}

namespace ViDi2.VisionPro
{
    public abstract class ToolRecordBase : Record, IToolRecord
    {
        protected ToolRecordBase(IMarking marking, IImage image, string name, bool heatmap) : base(image, name)
        {
            Marking = marking;
            var views = marking?.Views ?? new IView[0];
            for (var i = 0; i < views.Count; i++) SubRecords.Add(new ViewRecord(views[i], i));
            if (heatmap && image != null) SubRecords.Add(new CogRecord("Heatmap", Heatmap(image, views)));
        }

        public IMarking Marking { get; }
        public bool RegionGraphicsVisible { get; private set; } = true;

        public void SetRegionGraphicsVisibility(bool visible) => RegionGraphicsVisible = visible;

        private static ICogImage Heatmap(IImage image, System.Collections.Generic.IReadOnlyList<IView> views)
        {
            var map = new CogImage8Grey(image.Width, image.Height);
            foreach (var view in views)
            {
                var toView = view.Pose;
                toView.Invert();
                for (var y = 0; y < image.Height; y++)
                    for (var x = 0; x < image.Width; x++)
                    {
                        var u = toView.M11 * (x + 0.5) + toView.M12 * (y + 0.5) + toView.OffsetX;
                        var v = toView.M21 * (x + 0.5) + toView.M22 * (y + 0.5) + toView.OffsetY;
                        if (Math.Abs(u) <= view.Size.Width / 2.0 && Math.Abs(v) <= view.Size.Height / 2.0) map.SetPixel(x, y, image.GetPixel(x, y));
                    }
            }
            return map;
        }
    }

    public class RedToolRecord : ToolRecordBase
    {
        public RedToolRecord(IRedMarking marking, IImage image, string name, bool createHeatmap) : base(marking, image, name, createHeatmap) { }
    }

    public class GreenToolRecord : ToolRecordBase
    {
        public GreenToolRecord(IGreenMarking marking, IImage image, string name, bool createHeatmap = false) : base(marking, image, name, createHeatmap) { }
    }

    public class BlueToolRecord : ToolRecordBase
    {
        public BlueToolRecord(IBlueMarking marking, IImage image, string name) : base(marking, image, name, false)
        {
            var views = marking?.Views ?? new IBlueView[0];
            for (var i = 0; i < views.Count; i++)
            {
                var viewRecord = SubRecords[i];
                var pose = views[i].Pose;
                for (var f = 0; f < views[i].Features.Count; f++)
                {
                    var feature = views[i].Features[f];
                    viewRecord.SubRecords.Add(new CogRecord("Feature" + f, ViewRecord.RectangleOf(pose.MovedTo(feature.X, feature.Y), feature.Size.Width, feature.Size.Height)));
                }
                for (var m = 0; m < views[i].Matches.Count; m++)
                    viewRecord.SubRecords.Add(new CogRecord("Match" + m, views[i].Matches[m].FeatureString));
            }
        }

        public bool FeatureGraphicsVisible { get; private set; } = true;
        public bool ModelGraphicsVisible { get; private set; } = true;

        public void SetFeatureGraphicsVisibility(bool visible) => FeatureGraphicsVisible = visible;
        public void SetModelGraphicsVisibility(bool visible) => ModelGraphicsVisible = visible;
    }
}

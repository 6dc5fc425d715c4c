// Stand-in for the engine library's vision bridge: calibrated markings. Init copies a marking with every
// pose composed with the transform (transform after pose: view coordinates -> pixels -> calibrated space) and
// every feature position mapped through it; scores, tags, sizes and strings are kept. A null transform keeps
// the marking's own coordinates.
using System.Collections.Generic;
using System.Linq;
using Cognex.VisionPro;

namespace ViDi2.VisionPro.Calibration
{
    internal static class Calibrate
    {
        public static T Check<T>(IMarking marking) where T : class, IMarking =>
            marking as T ?? throw new InvalidArgumentException($"A {typeof(T).Name} is needed to calibrate, not {(marking == null ? "null" : marking.GetType().Name)}.");

        public static Pose Map(Pose pose, CogTransform2DLinear t)
        {
            if (t == null) return pose;
            return ((CogTransform2DLinear)t.ComposeBase(pose.ToTransform())).ToPose();
        }

        public static IFeature Map(IFeature f, CogTransform2DLinear t)
        {
            double x = f.X, y = f.Y;
            t?.MapPoint(f.X, f.Y, out x, out y);
            return new Feature(f.Name, f.Score, x, y, f.Size);
        }
    }

    public class CalibratedRedMarking : IRedMarking
    {
        public string ToolName { get; private set; }
        public IReadOnlyList<IRedView> Views { get; private set; } = new IRedView[0];
        IReadOnlyList<IView> IMarking.Views => Views;

        public void Init(IMarking uncalibrated, CogTransform2DLinear transform)
        {
            var m = Calibrate.Check<IRedMarking>(uncalibrated);
            ToolName = m.ToolName;
            Views = m.Views.Select(v => (IRedView)new RedView(Calibrate.Map(v.Pose, transform), v.Size, v.Score, v.Threshold)).ToList();
        }
    }

    public class CalibratedGreenMarking : IGreenMarking
    {
        public string ToolName { get; private set; }
        public IReadOnlyList<IGreenView> Views { get; private set; } = new IGreenView[0];
        IReadOnlyList<IView> IMarking.Views => Views;

        public void Init(IMarking uncalibrated, CogTransform2DLinear transform)
        {
            var m = Calibrate.Check<IGreenMarking>(uncalibrated);
            ToolName = m.ToolName;
            Views = m.Views.Select(v => (IGreenView)new GreenView(Calibrate.Map(v.Pose, transform), v.Size, v.Tags, v.BestTag)).ToList();
        }
    }

    public class CalibratedBlueMarking : IBlueMarking
    {
        public string ToolName { get; private set; }
        public IReadOnlyList<IBlueView> Views { get; private set; } = new IBlueView[0];
        IReadOnlyList<IView> IMarking.Views => Views;

        public void Init(IMarking uncalibrated, CogTransform2DLinear transform)
        {
            var m = Calibrate.Check<IBlueMarking>(uncalibrated);
            ToolName = m.ToolName;
            Views = m.Views.Select(v =>
            {
                var features = v.Features.Select(f => Calibrate.Map(f, transform)).ToList();
                var originals = v.Features.ToList();
                IFeature Mapped(IFeature f) => originals.IndexOf(f) is var i && i >= 0 ? features[i] : Calibrate.Map(f, transform);
                var matches = v.Matches.Select(match => (IMatch)new Match(match.Features.Select(Mapped).ToList())).ToList();
                return (IBlueView)new BlueView(Calibrate.Map(v.Pose, transform), v.Size, features, matches);
            }).ToList();
        }
    }
}

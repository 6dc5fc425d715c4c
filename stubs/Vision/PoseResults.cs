// Stand-in for the vision library: results of its pattern-search tools, each result holding a pose
// (a transform mapping the found pattern's own space into the image's selected space).
using System.Collections.Generic;

namespace Cognex.VisionPro.PMAlign
{
    public class CogPMAlignResult
    {
        private readonly CogTransform2DLinear _pose;
        public CogPMAlignResult(CogTransform2DLinear pose) => _pose = pose.LinearTransform(0, 0);
        /// <summary>A copy of the pose.</summary>
        public CogTransform2DLinear GetPose() => _pose.LinearTransform(0, 0);
    }

    public class CogPMAlignResults
    {
        private readonly List<CogPMAlignResult> _items = new List<CogPMAlignResult>();
        public int Count => _items.Count;
        public CogPMAlignResult this[int index] => _items[index];
        public void Add(CogPMAlignResult result) => _items.Add(result);
    }
}

namespace Cognex.VisionPro.SearchMax
{
    public class CogSearchMaxResult
    {
        private readonly CogTransform2DLinear _pose;
        public CogSearchMaxResult(CogTransform2DLinear pose) => _pose = pose.LinearTransform(0, 0);
        /// <summary>A copy of the pose.</summary>
        public CogTransform2DLinear GetPose() => _pose.LinearTransform(0, 0);
    }

    public class CogSearchMaxResults
    {
        private readonly List<CogSearchMaxResult> _items = new List<CogSearchMaxResult>();
        public int Count => _items.Count;
        public CogSearchMaxResult this[int index] => _items[index];
        public void Add(CogSearchMaxResult result) => _items.Add(result);
    }
}

namespace Cognex.VisionPro.PMRedLine
{
    public class CogPMRedLineResult
    {
        private readonly CogTransform2DLinear _pose;
        public CogPMRedLineResult(CogTransform2DLinear pose) => _pose = pose.LinearTransform(0, 0);
        /// <summary>A copy of the pose.</summary>
        public CogTransform2DLinear GetPose() => _pose.LinearTransform(0, 0);
    }

    public class CogPMRedLineResults
    {
        private readonly List<CogPMRedLineResult> _items = new List<CogPMRedLineResult>();
        public int Count => _items.Count;
        public CogPMRedLineResult this[int index] => _items[index];
        public void Add(CogPMRedLineResult result) => _items.Add(result);
    }
}

// Stand-in for the vision library: images and their coordinate spaces.
// Coordinate spaces: "@" is the root space; "#" is the pixel space, tied to the root by the image's
// PixelFromRootTransform (maps root points to pixel points); "." means the selected space
// (SelectedSpaceName, "@" for a new image). Every other space is named and added with
// AddSpace(parent, name, t, ...), where t maps points of the new space into its parent space.
// GetTransform(to, from) returns a new transform mapping points given in "from" into "to".
// Pixel (i, j) covers [i, i+1) x [j, j+1) in pixel space.
using System;
using System.Collections.Generic;

namespace Cognex.VisionPro
{
    public interface ICogImage
    {
        int Width { get; }
        int Height { get; }
        string SelectedSpaceName { get; set; }
        ICogTransform2D PixelFromRootTransform { get; set; }
        CogCoordinateSpaceTree CoordinateSpaceTree { get; }
        ICogTransform2D GetTransform(string outputSpaceName, string inputSpaceName);
    }

    public enum CogAddSpaceConstants
    {
        /// <summary>A space of the same name is replaced.</summary>
        ReplaceDuplicate,
    }

    /// <summary>The named spaces of one image, with its selected space and pixel-from-root transform.</summary>
    public class CogCoordinateSpaceTree
    {
        private const string Root = "@", Pixel = "#", Selected = ".";
        private readonly Dictionary<string, (string Parent, CogTransform2DLinear ParentFromSpace)> _spaces =
            new Dictionary<string, (string, CogTransform2DLinear)>();
        private string _selected = Root;
        private CogTransform2DLinear _pixelFromRoot = new CogTransform2DLinear();

        public string SelectedSpaceName
        {
            get => _selected;
            set
            {
                if (value == Selected || !Contains(value)) throw new ArgumentException($"No coordinate space named '{value}'.");
                _selected = value;
            }
        }

        public ICogTransform2D PixelFromRootTransform
        {
            get => _pixelFromRoot;
            set => _pixelFromRoot = CogTransform2DLinear.AsLinear(value ?? throw new ArgumentNullException(nameof(value))).Copy();
        }

        /// <summary>
        /// Adds (or, with ReplaceDuplicate, replaces) the space <paramref name="name"/> under
        /// <paramref name="parentName"/>; <paramref name="spaceToParent"/> maps points of the new space into the
        /// parent. With <paramref name="copyTransform"/> a copy is kept, else the given instance itself.
        /// </summary>
        public void AddSpace(string parentName, string name, ICogTransform2D spaceToParent, bool copyTransform, CogAddSpaceConstants mode)
        {
            if (string.IsNullOrEmpty(name) || name == Root || name == Pixel || name == Selected)
                throw new ArgumentException($"'{name}' cannot be added as a space.");
            var parent = Resolve(parentName);
            for (var p = parent; p != Root && p != Pixel; p = _spaces[p].Parent)
            {
                if (p == name) throw new ArgumentException($"'{name}' cannot be placed under its own descendant '{parentName}'.");
            }
            var t = CogTransform2DLinear.AsLinear(spaceToParent ?? throw new ArgumentNullException(nameof(spaceToParent)));
            _spaces[name] = (parent, copyTransform ? t.Copy() : t);
        }

        public ICogTransform2D GetTransform(string outputSpaceName, string inputSpaceName) =>
            RootFrom(Resolve(outputSpaceName)).Invert().ComposeBase(RootFrom(Resolve(inputSpaceName)));

        internal bool Contains(string name) => name == Root || name == Pixel || name == Selected || (name != null && _spaces.ContainsKey(name));

        private string Resolve(string name)
        {
            if (!Contains(name)) throw new ArgumentException($"No coordinate space named '{name}'.");
            return name == Selected ? _selected : name;
        }

        /// <summary>Maps points of the (resolved) space into the root space.</summary>
        private CogTransform2DLinear RootFrom(string name)
        {
            if (name == Root) return new CogTransform2DLinear();
            if (name == Pixel) return (CogTransform2DLinear)_pixelFromRoot.Invert();
            var (parent, parentFromSpace) = _spaces[name];
            return (CogTransform2DLinear)RootFrom(parent).ComposeBase(parentFromSpace);
        }

        internal CogCoordinateSpaceTree Copy()
        {
            var r = new CogCoordinateSpaceTree { _selected = _selected, _pixelFromRoot = _pixelFromRoot.Copy() };
            foreach (var s in _spaces) r._spaces[s.Key] = (s.Value.Parent, s.Value.ParentFromSpace.Copy());
            return r;
        }
    }

    /// <summary>An 8-bit gray image, row-major, with its coordinate-space tree.</summary>
    public class CogImage8Grey : ICogImage
    {
        private readonly byte[] _pixels;

        public CogImage8Grey(int width, int height)
        {
            if (width < 0 || height < 0) throw new ArgumentOutOfRangeException(width < 0 ? nameof(width) : nameof(height));
            Width = width;
            Height = height;
            _pixels = new byte[width * height];
        }

        public int Width { get; }
        public int Height { get; }
        public CogCoordinateSpaceTree CoordinateSpaceTree { get; internal set; } = new CogCoordinateSpaceTree();

        public string SelectedSpaceName
        {
            get => CoordinateSpaceTree.SelectedSpaceName;
            set => CoordinateSpaceTree.SelectedSpaceName = value;
        }

        public ICogTransform2D PixelFromRootTransform
        {
            get => CoordinateSpaceTree.PixelFromRootTransform;
            set => CoordinateSpaceTree.PixelFromRootTransform = value;
        }

        public ICogTransform2D GetTransform(string outputSpaceName, string inputSpaceName) =>
            CoordinateSpaceTree.GetTransform(outputSpaceName, inputSpaceName);

        public byte GetPixel(int x, int y) => _pixels[Index(x, y)];

        public void SetPixel(int x, int y, byte value) => _pixels[Index(x, y)] = value;

        private int Index(int x, int y)
        {
            if (x < 0 || x >= Width || y < 0 || y >= Height) throw new ArgumentOutOfRangeException($"Pixel ({x}, {y}) is outside the {Width}x{Height} image.");
            return y * Width + x;
        }
    }

    /// <summary>
    /// A rectangle of sides SideXLength and SideYLength centred at (CenterX, CenterY); its X side points
    /// at angle Rotation and its Y side at Rotation + Skew + pi/2 (radians).
    /// </summary>
    public class CogRectangleAffine
    {
        /// <summary>A unit square centred at the origin.</summary>
        public CogRectangleAffine() => SetCenterLengthsRotationSkew(0, 0, 1, 1, 0, 0);

        public double CenterX { get; private set; }
        public double CenterY { get; private set; }
        public double SideXLength { get; private set; }
        public double SideYLength { get; private set; }
        public double Rotation { get; private set; }
        public double Skew { get; private set; }

        public void SetCenterLengthsRotationSkew(double centerX, double centerY, double sideXLength, double sideYLength, double rotation, double skew)
        {
            CenterX = centerX; CenterY = centerY; SideXLength = sideXLength; SideYLength = sideYLength; Rotation = rotation; Skew = skew;
        }
    }
}

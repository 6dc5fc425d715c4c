// Stand-in for the vision library: 2D transforms.
// A CogTransform2DLinear is the affine map  x' = E11*x + E12*y + TX,  y' = E21*x + E22*y + TY
// (column vectors, row-major elements). A.ComposeBase(B) is "A after B": B is applied first.
// Its text form (ToString and a TypeConverter, so Json.NET stores it as a string) is
// "E11 E12 E21 E22 TX TY" in the invariant culture.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Cognex.VisionPro
{
    [TypeConverter(typeof(CogTransform2DTextConverter))]
    public interface ICogTransform2D
    {
        void MapPoint(double mapperX, double mapperY, out double mappedX, out double mappedY);

        /// <summary>Returns a new transform equal to this one applied after <paramref name="baseTransform"/>.</summary>
        ICogTransform2D ComposeBase(ICogTransform2D baseTransform);

        /// <summary>The local linear (affine) approximation at (x, y); for a linear transform, a copy of it.</summary>
        CogTransform2DLinear LinearTransform(double x, double y);

        /// <summary>Returns a new transform, the inverse of this one (this one is not changed).</summary>
        ICogTransform2D Invert();
    }

    [TypeConverter(typeof(CogTransform2DTextConverter))]
    public class CogTransform2DLinear : ICogTransform2D
    {
        private double _a = 1, _b, _c, _d = 1, _tx, _ty;

        /// <summary>The identity transform.</summary>
        public CogTransform2DLinear() { }

        public void SetMatrixElementsTranslation(double e11, double e12, double e21, double e22, double translationX, double translationY)
        {
            _a = e11; _b = e12; _c = e21; _d = e22; _tx = translationX; _ty = translationY;
        }

        public void GetMatrixElementsTranslation(out double e11, out double e12, out double e21, out double e22, out double translationX, out double translationY)
        {
            e11 = _a; e12 = _b; e21 = _c; e22 = _d; translationX = _tx; translationY = _ty;
        }

        /// <summary>
        /// Geometric mean scale, sqrt(|det|). Setting it multiplies the linear part so that rotation,
        /// skew, aspect and translation are kept; a degenerate (det 0) linear part becomes value * identity.
        /// </summary>
        public double Scaling
        {
            get => Math.Sqrt(Math.Abs(_a * _d - _b * _c));
            set
            {
                var current = Scaling;
                if (current == 0) { _a = value; _b = 0; _c = 0; _d = value; return; }
                var f = value / current;
                _a *= f; _b *= f; _c *= f; _d *= f;
            }
        }

        public void MapPoint(double mapperX, double mapperY, out double mappedX, out double mappedY)
        {
            mappedX = _a * mapperX + _b * mapperY + _tx;
            mappedY = _c * mapperX + _d * mapperY + _ty;
        }

        public ICogTransform2D ComposeBase(ICogTransform2D baseTransform)
        {
            var o = AsLinear(baseTransform);
            var r = new CogTransform2DLinear();
            r.SetMatrixElementsTranslation(
                _a * o._a + _b * o._c, _a * o._b + _b * o._d,
                _c * o._a + _d * o._c, _c * o._b + _d * o._d,
                _a * o._tx + _b * o._ty + _tx, _c * o._tx + _d * o._ty + _ty);
            return r;
        }

        public CogTransform2DLinear LinearTransform(double x, double y) => Copy();

        public ICogTransform2D Invert()
        {
            var det = _a * _d - _b * _c;
            if (det == 0) throw new InvalidOperationException("The transform is singular and has no inverse.");
            double ia = _d / det, ib = -_b / det, ic = -_c / det, id = _a / det;
            var r = new CogTransform2DLinear();
            r.SetMatrixElementsTranslation(ia, ib, ic, id, -(ia * _tx + ib * _ty), -(ic * _tx + id * _ty));
            return r;
        }

        internal CogTransform2DLinear Copy()
        {
            var r = new CogTransform2DLinear();
            r.SetMatrixElementsTranslation(_a, _b, _c, _d, _tx, _ty);
            return r;
        }

        public override string ToString() =>
            string.Join(" ", new[] { _a, _b, _c, _d, _tx, _ty }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));

        public static CogTransform2DLinear Parse(string text)
        {
            var v = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (v.Length != 6) throw new FormatException("A linear transform is six numbers: E11 E12 E21 E22 TX TY.");
            var r = new CogTransform2DLinear();
            r.SetMatrixElementsTranslation(v[0], v[1], v[2], v[3], v[4], v[5]);
            return r;
        }

        internal static CogTransform2DLinear AsLinear(ICogTransform2D t) =>
            t as CogTransform2DLinear ?? throw new NotSupportedException("Only linear transforms are supported.");
    }

    /// <summary>Converts transforms to and from their text form.</summary>
    internal class CogTransform2DTextConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) =>
            destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string s ? CogTransform2DLinear.Parse(s) : base.ConvertFrom(context, culture, value);

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) =>
            destinationType == typeof(string) && value is CogTransform2DLinear t ? t.ToString() : base.ConvertTo(context, culture, value, destinationType);
    }
}

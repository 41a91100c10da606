/*
 * Visual styles in an inheritance chain. Style holds blend mode and opacity, StrokedStyle adds a
 * stroke, FilledStyle adds a fill brush, and TextStyle adds a text format. Each Clone override
 * calls its base first, which ends in a memberwise copy. A deep clone then replaces the reference
 * its own level adds with a copy, so a deep clone shares no stroke, brush or format with the
 * original, while a shallow one shares them all.
 */
using OblaRo.Spatial;

namespace OblaRo.Drawing
{
    public class Stroke
    {
        /// <summary>
        /// A new stroke is one unit thick.
        /// </summary>
        public float Thickness { get; set; } = 1;

        public StrokeJointStyle JointStyle { get; set; }

        public Brush? Brush { get; set; }
    }

    public class Style
    {
        public BlendMode BlendMode { get; set; }

        public float Opacity { get; set; } = 1;

        public virtual bool HasStroke()
        {
            return false;
        }

        /// <summary>A copy; a deep copy also copies the strokes, brushes and text format it holds.</summary>
        public virtual Style Clone(bool deep)
        {
            return (Style)MemberwiseClone();
        }
    }

    public class StrokedStyle : Style
    {
        public Stroke? Stroke { get; set; }

        public override bool HasStroke()
        {
            // A stroke with no brush, or with zero or negative thickness, draws nothing, so it
            // counts as no stroke.
            return Stroke is { Brush: not null } stroke && stroke.Thickness > 0;
        }

        public override Style Clone(bool deep)
        {
            var clone = (StrokedStyle)base.Clone(deep);
            if (deep && Stroke is { } stroke)
            {
                // A deep clone gets a new Stroke with copied values and a cloned brush. A shallow
                // clone keeps pointing at the same Stroke.
                clone.Stroke = new Stroke { Thickness = stroke.Thickness, JointStyle = stroke.JointStyle, Brush = stroke.Brush?.Clone(true) };
            }
            return clone;
        }
    }

    public class FilledStyle : StrokedStyle
    {
        public Brush? Fill { get; set; }

        public bool HasFill()
        {
            return Fill is not null;
        }

        public override Style Clone(bool deep)
        {
            var clone = (FilledStyle)base.Clone(deep);
            if (deep)
            {
                // A null fill stays null through the conditional access.
                clone.Fill = Fill?.Clone(true);
            }
            return clone;
        }
    }

    public interface ITextFormat
    {
        string FontFamily { get; set; }

        float FontSize { get; set; }

        TextWeight Weight { get; set; }

        bool IsItalic { get; set; }

        bool IsUnderlined { get; set; }
    }

    public class TextFormat : ITextFormat
    {
        public string FontFamily { get; set; } = "Source Sans Pro";

        public float FontSize { get; set; } = 12;

        public TextWeight Weight { get; set; } = TextWeight.Normal;

        public bool IsItalic { get; set; }

        public bool IsUnderlined { get; set; }

        internal TextFormat Clone()
        {
            return (TextFormat)MemberwiseClone();
        }
    }

    public class TextStyle : FilledStyle
    {
        /// <summary>
        /// The setter is private, so only Clone replaces the format, which it does to detach the
        /// copy from the original.
        /// </summary>
        public TextFormat Format { get; private set; } = new();

        /// <summary>A copy whose font size is scaled by the transform.</summary>
        public TextStyle Transform(TransformationMatrix transform)
        {
            // Clones deeply first, so scaling leaves this style's format untouched. For example, a
            // size of 12 with a vertical scale of 2 gives 24 on the copy.
            var clone = (TextStyle)Clone(true);
            clone.Format.FontSize = Format.FontSize * transform.VerticalScale;
            return clone;
        }

        public override Style Clone(bool deep)
        {
            var clone = (TextStyle)base.Clone(deep);
            if (deep)
            {
                clone.Format = Format.Clone();
            }
            return clone;
        }
    }
}

/*
 * Adds binary persistence to a SkiaSharp paint. SaveObject writes color, stroke settings and text
 * size, plus an optional shader and an optional typeface, each optional part preceded by a boolean
 * flag. ReadObject reads the fields back in exactly the same order, so any change to one method
 * must be mirrored in the other. FromSKPaint turns an ordinary paint into this type by copying its
 * properties, and the nested binder limits the types that shader data may deserialize into.
 */
using SkiaSharp;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;


namespace LorreNor.Common
{
    public class SKPaintSavable : SKPaint, ISavable
    {
        public SKPaintSavable()
        {
            // Default for new instances; ReadObject never touches IsAntialias, so loaded paints
            // keep it on, while FromSKPaint overwrites it with the source value.
            IsAntialias = true;
        }

        public void ReadObject(BinaryReader reader)
        {
            float h = reader.ReadSingle();
            float s = reader.ReadSingle();
            float l = reader.ReadSingle();
            // The color was stored as hue, saturation and lightness floats followed by the alpha
            // byte.
            Color = SKColor.FromHsl(h, s, l, reader.ReadByte());
            IsStroke = reader.ReadBoolean();
            bool useShader = reader.ReadBoolean();
            // When the flag is false, the current Shader is left as it is.
            if (useShader)
            {
                // The binder resolves type names only within the SkiaSharp assembly that defines
                // SKShader and throws for any name not found there.
                var newShader = new BinaryFormatter { Binder = new ShaderBinder() }.Deserialize(reader.BaseStream);
                Shader = (SKShader)newShader;
            }

            StrokeCap = (SKStrokeCap)reader.ReadInt32();
            StrokeJoin = (SKStrokeJoin)reader.ReadInt32();
            StrokeMiter = reader.ReadSingle();
            StrokeWidth = reader.ReadSingle();
            TextSize = reader.ReadSingle();
            bool useTypeFace = reader.ReadBoolean();
            // Without the flag, Typeface is left unchanged; with it, the font is looked up again
            // by family name, weight, width and slant rather than restored from saved font data.
            if (useTypeFace)
            {
                string familyName = reader.ReadString();
                int fontWeight = reader.ReadInt32();
                int fontWidth = reader.ReadInt32();
                SKFontStyleSlant fontStyleSlant = (SKFontStyleSlant)reader.ReadInt32();
                Typeface = SKTypeface.FromFamilyName(familyName, fontWeight, fontWidth, fontStyleSlant);
            }
        }

        /// <summary>
        /// version is not used; the written layout does not depend on it.
        /// </summary>
        public void SaveObject(BinaryWriter writer, int? version = null)
        {
            float h, s, l;
            Color.ToHsl(out h, out s, out l);
            writer.Write(h);
            writer.Write(s);
            writer.Write(l);
            // Alpha is written as a single byte, matching ReadByte on the reading side.
            writer.Write(Color.Alpha);
            writer.Write(IsStroke);
            // Skia's native shaders cannot be serialized, so only a serializable one is written.
            if (Shader == null || !Shader.GetType().IsSerializable)
                writer.Write(false);
            else
            {
                writer.Write(true);
                var formatter = new BinaryFormatter();
                formatter.Serialize(writer.BaseStream, Shader);
            }

            writer.Write((int)StrokeCap);
            writer.Write((int)StrokeJoin);
            writer.Write(StrokeMiter);
            writer.Write(StrokeWidth);
            writer.Write(TextSize);
            // The flag comes first, then the four font fields as a string and three ints, matching
            // the reads in ReadObject.
            writer.Write(Typeface != null);
            if (Typeface != null)
            {
                writer.Write(Typeface.FamilyName);
                writer.Write(Typeface.FontWeight);
                writer.Write(Typeface.FontWidth);
                writer.Write((int)Typeface.FontSlant);
            }
        }

        /// <summary>
        /// Copies each listed property onto a new instance so that an ordinary paint can be saved
        /// with SaveObject.
        /// </summary>
        public static SKPaintSavable FromSKPaint(SKPaint paint)
        {
            return new SKPaintSavable()
            {
                BlendMode = paint.BlendMode,
                Color = paint.Color,
                ColorFilter = paint.ColorFilter,
                DeviceKerningEnabled = paint.DeviceKerningEnabled,
                FakeBoldText = paint.FakeBoldText,
                FilterQuality = paint.FilterQuality,
                HintingLevel = paint.HintingLevel,
                ImageFilter = paint.ImageFilter,
                IsAntialias = paint.IsAntialias,
                IsAutohinted = paint.IsAutohinted,
                IsDither = paint.IsDither,
                IsEmbeddedBitmapText = paint.IsEmbeddedBitmapText,
                IsLinearText = paint.IsLinearText,
                IsStroke = paint.IsStroke,
                IsVerticalText = paint.IsVerticalText,
                LcdRenderText = paint.LcdRenderText,
                MaskFilter = paint.MaskFilter,
                PathEffect = paint.PathEffect,
                Shader = paint.Shader,
                StrokeCap = paint.StrokeCap,
                StrokeJoin = paint.StrokeJoin,
                StrokeMiter = paint.StrokeMiter,
                StrokeWidth = paint.StrokeWidth,
                Style = paint.Style,
                SubpixelText = paint.SubpixelText,
                TextAlign = paint.TextAlign,
                TextEncoding = paint.TextEncoding,
                TextScaleX = paint.TextScaleX,
                TextSize = paint.TextSize,
                TextSkewX = paint.TextSkewX,
                Typeface = paint.Typeface,
            };
        }

        private sealed class ShaderBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // assemblyName is ignored; the type name is looked up only in SkiaSharp's
                // assembly, and a name not found there throws SerializationException.
                Type type = typeof(SKShader).Assembly.GetType(typeName);
                if (type == null)
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }
        }
    }
}

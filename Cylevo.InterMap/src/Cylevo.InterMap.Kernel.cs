/*
 * Resolves, formats, measures and draws map labels, and stores map objects on the Windows
 * clipboard. Renderer_Text takes a label either as literal text or from a data column of an
 * object's semantics, then formats it, clips it and may transliterate it before a TextPathBuilder
 * lays it out. Its font, outline pen and fill brush exist only between BeginDraw and EndDraw, so
 * the measuring and drawing helpers must run inside that pair; a missing pen or brush skips that
 * pass. Settings round-trip through ISerializable under fixed keys. ClipboardCollection keeps
 * clones of map objects, puts itself on the clipboard and reads objects back filtered by type,
 * with SecurityManager checks switched off around each access.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;
using Cylevo.Sys.Utilities;

#pragma warning restore

namespace Cylevo.InterMap
{
    /// <summary>
    /// Base for text renderers: holds label and font settings that raise change notifications, and
    /// offers the string building, measuring and drawing helpers subclasses call during a draw
    /// pass.
    /// </summary>
    public abstract class Renderer_Text : Renderer, IText
    {
        private const float BIG_SIZE = 1000000;

        /// <summary>
        /// Compares the lower-cased input with each Cyrillic letter in turn; every test runs, so
        /// the last match decides. Input that matches nothing, such as digits, Latin letters or
        /// punctuation, is returned unchanged, and an empty string comes back empty. If the first
        /// character is upper case, only the first Latin letter is raised, so "Ш" gives "Sh" and
        /// "Щ" gives "Sch". A null argument throws at ToLower.
        /// </summary>
        public static string SymbolToTranslit(string symbolRussian)
        {
            string result = string.Empty;


            if (symbolRussian.ToLower() == "а")
            {
                result = "a";
            }
            if (symbolRussian.ToLower() == "б")
            {
                result = "b";
            }
            if (symbolRussian.ToLower() == "в")
            {
                result = "v";
            }
            if (symbolRussian.ToLower() == "г")
            {
                result = "g";
            }
            if (symbolRussian.ToLower() == "д")
            {
                result = "d";
            }
            if (symbolRussian.ToLower() == "е")
            {
                result = "e";
            }
            if (symbolRussian.ToLower() == "ё")
            {
                result = "yo";
            }
            if (symbolRussian.ToLower() == "ж")
            {
                result = "zh";
            }
            if (symbolRussian.ToLower() == "з")
            {
                result = "z";
            }
            if (symbolRussian.ToLower() == "и")
            {
                result = "i";
            }
            if (symbolRussian.ToLower() == "й")
            {
                result = "j";
            }
            if (symbolRussian.ToLower() == "о")
            {
                result = "o";
            }
            if (symbolRussian.ToLower() == "к")
            {
                result = "k";
            }
            if (symbolRussian.ToLower() == "л")
            {
                result = "l";
            }
            if (symbolRussian.ToLower() == "м")
            {
                result = "m";
            }
            if (symbolRussian.ToLower() == "н")
            {
                result = "n";
            }
            if (symbolRussian.ToLower() == "о")
            {
                result = "o";
            }
            if (symbolRussian.ToLower() == "п")
            {
                result = "p";
            }
            if (symbolRussian.ToLower() == "р")
            {
                result = "r";
            }
            if (symbolRussian.ToLower() == "с")
            {
                result = "s";
            }
            if (symbolRussian.ToLower() == "т")
            {
                result = "t";
            }
            if (symbolRussian.ToLower() == "у")
            {
                result = "u";
            }
            if (symbolRussian.ToLower() == "ф")
            {
                result = "f";
            }
            if (symbolRussian.ToLower() == "х")
            {
                result = "h";
            }
            if (symbolRussian.ToLower() == "ц")
            {
                result = "c";
            }
            if (symbolRussian.ToLower() == "ш")
            {
                result = "sh";
            }
            if (symbolRussian.ToLower() == "щ")
            {
                result = "sch";
            }
            if (symbolRussian.ToLower() == "ч")
            {
                result = "ch";
            }
            // The hard and soft signs map to punctuation rather than letters, so they stay visible
            // in the output.
            if (symbolRussian.ToLower() == "ъ")
            {
                result = "#";
            }
            if (symbolRussian.ToLower() == "ы")
            {
                result = "y";
            }
            if (symbolRussian.ToLower() == "ь")
            {
                result = "'";
            }
            if (symbolRussian.ToLower() == "э")
            {
                result = "je";
            }
            if (symbolRussian.ToLower() == "ю")
            {
                result = "yu";
            }
            if (symbolRussian.ToLower() == "я")
            {
                result = "ya";
            }

            // An empty result means no letter matched, which is why the original symbol is
            // returned in the else branch.
            if (result != string.Empty)
            {
                if (char.IsUpper(symbolRussian, 0))
                {
                    // For a one-letter result the second Substring is empty: "Б" becomes "b" and
                    // then "B".
                    string resultupper = result.Substring(0, 1).ToUpper() +
                                         result.Substring(1, result.Length - 1);
                    return resultupper;
                }
                else
                    return result;
            }
            else
                return symbolRussian;
        }


        /// <summary>
        /// Passes each character to SymbolToTranslit as a one-character string and joins the
        /// pieces, so "Дом" gives "D" + "o" + "m" = "Dom". The output may be longer than the input,
        /// because some letters map to two or three Latin characters. A null argument throws when
        /// Length is read.
        /// </summary>
        public static string StringToTranslit(string strRussian)
        {
            System.Text.StringBuilder strResult = new System.Text.StringBuilder();

            string strPart = string.Empty;
            string strRussianPart = string.Empty;

            for (int i = 0; i <= strRussian.Length - 1; i++)
            {
                strPart = strRussian.Substring(i, 1);
                strRussianPart = SymbolToTranslit(strPart);

                strResult.Append(strRussianPart);
            }
            return strResult.ToString();
        }


        /// <summary>
        /// Short alias that GetString and GetStringNew call when the thematic map asks for
        /// transliteration.
        /// </summary>
        public static string ToTranslit(string s)
        {
            return StringToTranslit(s);
        }

        /// <summary>
        /// Holds either literal text or a data-column reference, as judged by IsDataColumn in
        /// GetString and GetStringNew. Each setter here raises a notification only when the value
        /// actually changes.
        /// </summary>
        public string Value
        {
            get => _TextColumnName;
            set
            {
                if (_TextColumnName != value)
                {
                    _TextColumnName = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Either a composite format containing braces, used as is, or a bare specifier such as
        /// "N2", which GetString wraps as "{0:N2}".
        /// </summary>
        public string Format
        {
            get => _Format;
            set
            {
                if (_Format == value)
                    return;
                _Format = value;

                OnPropertyChanged(false, nameof(Format));
            }
        }

        public string FontFamilyName
        {
            get => _FontFamilyName;
            set
            {
                if (_FontFamilyName != value)
                {
                    _FontFamilyName = value;
                    OnPropertyChanged(nameof(FontFamilyName));
                }
            }
        }

        public Color FillColor
        {
            get => _FillColor;
            set
            {
                if (_FillColor != value)
                {
                    _FillColor = value;
                    OnPropertyChanged(nameof(FillColor));
                }
            }
        }

        public Color BevelColor
        {
            get => _BevelColor;
            set
            {
                if (_BevelColor != value)
                {
                    _BevelColor = value;
                    OnPropertyChanged(nameof(BevelColor));
                }
            }
        }

        /// <summary>
        /// Width of the outline pen; BeginDraw creates the pen only when this is above zero and
        /// BevelColor is not fully transparent.
        /// </summary>
        public float BevelWidth
        {
            get => _BevelWidth;
            set
            {
                if (_BevelWidth != value)
                {
                    _BevelWidth = value;
                    OnPropertyChanged(nameof(BevelWidth));
                }
            }
        }

        /// <summary>
        /// Letter spacing in percent: drawing and measuring pass it to TextPathBuilder divided by
        /// 100, so 50 becomes 0.5.
        /// </summary>
        public float Space
        {
            get => _Space;
            set
            {
                if (_Space != value)
                {
                    _Space = value;
                    OnPropertyChanged(nameof(Space));
                }
            }
        }

        public float FontSize
        {
            get => _FontSize;
            set
            {
                if (_FontSize != value)
                {
                    _FontSize = value;
                    OnPropertyChanged(nameof(FontSize));
                }
            }
        }

        public FontStyle FontStyle
        {
            get => _FontStyle;
            set
            {
                if (_FontStyle != value)
                {
                    _FontStyle = value;
                    OnPropertyChanged(nameof(FontStyle));
                }
            }
        }

        public HorizontalTextAlignment TextAlignment
        {
            get => _TextAlignment;
            set
            {
                if (_TextAlignment != value)
                {
                    _TextAlignment = value;
                    OnPropertyChanged(nameof(TextAlignment));
                }
            }
        }

        public bool IsTextWrappingEnabled
        {
            get => _IsTextWrappingEnabled;
            set
            {
                if (_IsTextWrappingEnabled != value)
                {
                    _IsTextWrappingEnabled = value;
                    OnPropertyChanged(nameof(IsTextWrappingEnabled));
                }
            }
        }

        /// <summary>
        /// Reaches the wrap calculator as DesiredAspectRatio, and only in MeasureText when wrapping
        /// is on.
        /// </summary>
        public float TextWrappingAspectRatio
        {
            get => _TextWrappingAspectRatio;
            set
            {
                if (_TextWrappingAspectRatio != value)
                {
                    _TextWrappingAspectRatio = value;
                    OnPropertyChanged(nameof(TextWrappingAspectRatio));
                }
            }
        }

        public int MinWrapTextLength
        {
            get => _MinWrapTextLength;
            set
            {
                if (_MinWrapTextLength != value)
                {
                    _MinWrapTextLength = value;
                    OnPropertyChanged(nameof(MinWrapTextLength));
                }
            }
        }

        /// <summary>
        /// When set, GetString hands it to the wrap calculator as MaxLength and clips any longer
        /// text.
        /// </summary>
        public int? MaxTextLength
        {
            get => _MaxTextLength;
            set
            {
                if (_MaxTextLength != value)
                {
                    _MaxTextLength = value;
                    OnPropertyChanged(nameof(MaxTextLength));
                }
            }
        }

        /// <summary>
        /// Drawing resources, all null outside BeginDraw/EndDraw; Pen and Brush also stay null when
        /// their colour has zero alpha.
        /// </summary>
        protected Pen Pen => _Pen;
        protected SolidBrush Brush => _Brush;
        protected Font Font => _Font;

        private string _TextColumnName = Strings.Str_Renderer_Text_DefaultValue;
        private string _Format = null;
        private string _FontFamilyName = FontFamily.GenericSansSerif.Name;
        private Color _FillColor = Color.Black;
        private Color _BevelColor = Color.White;
        private float _BevelWidth = 2f;
        private float _Space = 0;
        private float _FontSize = 8;
        private FontStyle _FontStyle = FontStyle.Regular;
        private HorizontalTextAlignment _TextAlignment = HorizontalTextAlignment.Left;
        private bool _IsTextWrappingEnabled = false;
        private float _TextWrappingAspectRatio = 0.75F;
        private int? _MaxTextLength = null; //null - значит без обрезания длинного текста!
        private int _MinWrapTextLength = 16;
        private Font _Font;
        private Pen _Pen;
        private SolidBrush _Brush;

        /// <summary>
        /// Shared builders keep the settings of their last call, which is why every helper sets
        /// font, spacing and alignment again before using them.
        /// </summary>
        protected TextPathBuilder _TextPathBuilder = new TextPathBuilder();
        protected TextWrapCalculator _TextWrapCalculator = new TextWrapCalculator();


        /// <summary>
        /// Caches the lower-cased names of installed font families in a static array on the first
        /// call; all renderers share it, and fonts installed later are not seen. Lower-casing both
        /// sides makes the lookup case-insensitive, and a null name throws at ToLower.
        /// </summary>
        private class FontFamilyExsistsCach
        {
            private static string[] _Families;

            public static bool FontFamilyExists(string fontFamilyName)
            {
                if (_Families == null)
                {
                    _Families = new string[FontFamily.Families.Length];
                    for (int i = 0; i < _Families.Length; i++)
                    {
                        _Families[i] = FontFamily.Families[i].Name.ToLower();
                    }
                }
                fontFamilyName = fontFamilyName.ToLower();
                for (int i = 0; i < _Families.Length; i++)
                {
                    if (_Families[i] == fontFamilyName)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #region Constructors

        public Renderer_Text()
        {
        }

        /// <summary>
        /// Deserialization reads the same keys GetObjectData writes. Colours are stored as ARGB
        /// integers and FontStyle as an int, so they go through FromArgb and a cast. The colour
        /// reads pass 0 as fallback; Color.FromArgb(0) has zero alpha, which BeginDraw treats as no
        /// outline or no fill.
        /// </summary>
        protected Renderer_Text(SerializationInfo information, StreamingContext context) : base(information, context)
        {
            information.TryGetValue("Value", ref _TextColumnName);
            information.TryGetValue("Format", ref _Format);
            information.TryGetValue("FontFamilyName", ref _FontFamilyName);
            _FillColor = Color.FromArgb(information.TryGetValue("FillColor", 0));
            _BevelColor = Color.FromArgb(information.TryGetValue("BevelColor", 0));
            information.TryGetValue("BevelWidth", ref _BevelWidth);
            information.TryGetValue("Space", ref _Space);
            information.TryGetValue("FontSize", ref _FontSize);
            _FontStyle = (FontStyle)information.TryGetValue("FontStyle", (int)FontStyle.Regular);
            information.TryGetValue("TextAlignment", ref _TextAlignment);
            information.TryGetValue("IsTextWrappingEnabled", ref _IsTextWrappingEnabled);
            information.TryGetValue("TextWrappingAspectRatio", ref _TextWrappingAspectRatio);
            information.TryGetValue("MaxTextLength", ref _MaxTextLength);
            information.TryGetValue("MinWrapTextLength", ref _MinWrapTextLength);
        }

        #endregion


        protected bool FontFamilyExists(string fontFamilyName)
        {
            return FontFamilyExsistsCach.FontFamilyExists(fontFamilyName);
        }

        /// <summary>
        /// Copies the settings fields directly, bypassing the setters, so no change notifications
        /// are raised; font, pen and brush are not copied because BeginDraw builds them. The source
        /// is cast with as, so a source that is not a Renderer_Text yields null and the first field
        /// read throws.
        /// </summary>
        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);

            Renderer_Text renderer = source as Renderer_Text;
            _TextColumnName = renderer._TextColumnName;
            _Format = renderer._Format;
            _FontFamilyName = renderer._FontFamilyName;
            _FillColor = renderer._FillColor;
            _BevelColor = renderer._BevelColor;
            _BevelWidth = renderer._BevelWidth;
            _Space = renderer._Space;
            _FontSize = renderer._FontSize;
            _FontStyle = renderer._FontStyle;
            _TextAlignment = renderer._TextAlignment;
            _IsTextWrappingEnabled = renderer._IsTextWrappingEnabled;
            _TextWrappingAspectRatio = renderer._TextWrappingAspectRatio;
            _MaxTextLength = renderer._MaxTextLength;
            _MinWrapTextLength = renderer._MinWrapTextLength;
        }

        /// <summary>
        /// Kept for existing callers; it produces the same string as GetString with clipping off.
        /// </summary>
        [Obsolete]
        protected string CreateString(IMapObjectSemantics semantics)
        {
            return GetString(semantics, false);
        }

        /// <summary>
        /// Builds the label for one object. A data-column Value is looked up in the semantics; a
        /// missing value returns null, which CreateStringPath turns into an empty path. A format
        /// with both braces is composite, so "{0} m" with 12 gives "12 m"; a bare specifier "N2"
        /// becomes "{0:N2}" and 12 gives "12.00" in the current culture. Clipping happens before
        /// transliteration, so the limit counts source characters and the transliterated result can
        /// be longer.
        /// </summary>
        protected string GetString(IMapObjectSemantics semantics, bool isAllowClipTail = false)
        {
            string text;
            if (IsDataColumn(_TextColumnName))
            {
                string columnName = GetColumnName(_TextColumnName);
                object value = semantics.TryGetValue(columnName);
                if (value == null)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(_Format))
                {
                    text = value.ToString();
                }
                else
                {
                    if (_Format.Contains("{") && _Format.Contains("}"))
                    {
                        text = string.Format(_Format, value);
                    }
                    else
                    {
                        string format = "{0:" + _Format + "}";
                        text = string.Format(format, value);
                    }
                }
            }
            else
            {
                // Literal text is used as is; Format is not applied to it.
                text = _TextColumnName;
            }
            if (_MaxTextLength != null)
            {
                if (text.Length > _MaxTextLength)
                {
                    // MaxLength is set on every call because the same calculator also serves
                    // wrapping in MeasureText.
                    _TextWrapCalculator.MaxLength = _MaxTextLength.Value;
                    text = _TextWrapCalculator.ClipTextTail(text);
                }
            }
            if (ThematicLayer.ThematicMap != null && ThematicLayer.ThematicMap.TranslateToTranslit)
            {
                text = ToTranslit(text);
            }
            return text;
        }

        /// <summary>
        /// Splits Value on commas and semicolons and trims each part. Column parts are resolved and
        /// silently dropped when their value is null, and literal parts are kept. A format holding
        /// a numbered placeholder gets all parts as arguments; a format with no braces at all is
        /// wrapped as "{0:...}" and applied to the first part. Any other format, or a formatting
        /// exception, leaves the text empty. With no format the parts are joined without separator,
        /// so literals "A; B" give "AB".
        /// </summary>
        protected string GetStringNew(IMapObjectSemantics semantics)
        {
            string text = "";
            IEnumerable<string> textParts = _TextColumnName.Split(new char[] { ',', ';' }).Select(s => s.Trim());
            List<string> list = new List<string>();
            foreach (string textPart in textParts)
            {
                if (IsDataColumn(textPart))
                {
                    string columnName = GetColumnName(textPart);
                    object value = semantics.TryGetValue(columnName);
                    if (value != null)
                    {
                        list.Add(value.ToString());
                        continue;
                    }
                    continue;
                }
                list.Add(textPart);
            }
            if (!string.IsNullOrEmpty(_Format))
            {
                // The pattern needs an opening brace, a digit and a closing brace, so "{0}"
                // matches but a lone "{" does not and falls through.
                if (Regex.IsMatch(_Format, "\\{\\d[^}]*\\}") && list.Count > 0)
                {
                    try
                    {
                        text = string.Format(_Format, list.ToArray());
                    }
                    catch
                    {
                    }
                }
                else if (!Regex.IsMatch(_Format, "(\\{)|(\\})"))
                {
                    string format = "{0:" + _Format + "}";
                    try
                    {
                        text = string.Format(format, list.ToArray());
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                text = string.Concat(list);
            }
            if (ThematicLayer.ThematicMap != null && ThematicLayer.ThematicMap.TranslateToTranslit)
            {
                text = ToTranslit(text);
            }
            return text;
        }

        /// <summary>
        /// Builds the glyph outline at the origin with the builder's current font and spacing;
        /// alignment is whatever the builder last held. A null string gives a new empty path, so
        /// callers always get a path to use and dispose.
        /// </summary>
        protected virtual GraphicsPath CreateStringPath(IMapObjectSemantics semantics)
        {
            _TextPathBuilder.SetFont(Font);
            _TextPathBuilder.Space = Space / 100f;
            var str = GetString(semantics);

            if (str == null)
            {
                return new GraphicsPath();
            }
            else
            {
                return _TextPathBuilder.BuildPath(str, new PointF(0, 0));
            }
        }

        #region Методы интерфейса ISerializable

        /// <summary>
        /// Writes each setting under the key the deserialization constructor reads; changing a key
        /// name breaks loading of data already stored.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Value", _TextColumnName);
            info.AddValue("Format", _Format);
            info.AddValue("FontFamilyName", _FontFamilyName);
            info.AddValue("FillColor", _FillColor.ToArgb());
            info.AddValue("BevelColor", _BevelColor.ToArgb());
            info.AddValue("BevelWidth", _BevelWidth);
            info.AddValue("Space", _Space);
            info.AddValue("FontSize", _FontSize);
            info.AddValue("FontStyle", (int)_FontStyle);
            info.AddValue("TextAlignment", _TextAlignment);
            info.AddValue("IsTextWrappingEnabled", _IsTextWrappingEnabled);
            info.AddValue("TextWrappingAspectRatio", _TextWrappingAspectRatio);
            info.AddValue("MaxTextLength", _MaxTextLength);
            info.AddValue("MinWrapTextLength", _MinWrapTextLength);
        }

        #endregion
        #region Draw

        /// <summary>
        /// Builds the font in points with character set 0. Pen and brush start with Color.Empty;
        /// DrawText, DrawOutline and FillPath set the real colour per call through GetColorForMode
        /// for the draw mode. The round line join keeps the thick outline from forming spikes at
        /// sharp glyph corners.
        /// </summary>
        public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
        {
            base.BeginDraw(thematicLayer, renderContext);
            _Font = new Font(this._FontFamilyName, this._FontSize, this._FontStyle, GraphicsUnit.Point, 0);
            if ((this._BevelColor.A > 0) && (this._BevelWidth > 0f))
            {
                this._Pen = new Pen(Color.Empty, this._BevelWidth)
                {
                    LineJoin = LineJoin.Round,
                    MiterLimit = this._BevelWidth
                };
            }
            if (this._FillColor.A > 0)
            {
                this._Brush = new SolidBrush(Color.Empty);
            }
        }

        /// <summary>
        /// Disposes and nulls each resource, so after the pass the helpers see null and skip
        /// drawing; the base cleanup runs last.
        /// </summary>
        public override void EndDraw()
        {
            if (_Font != null)
            {
                _Font.Dispose();
                _Font = null;
            }
            if (_Pen != null)
            {
                _Pen.Dispose();
                _Pen = null;
            }
            if (_Brush != null)
            {
                _Brush.Dispose();
                _Brush = null;
            }
            base.EndDraw();
        }

        /// <summary>
        /// For preview, writes sample text into the bound column so the label shows something: a
        /// one-letter sample in Web mode, the default label string otherwise. Literal text or an
        /// empty column name falls through to the base preview handling.
        /// </summary>
        public override void SpecifyPreviewMapObjectRow(MapObject previewMapObject, Size size, DrawMode drawMode = DrawMode.Preview)
        {
            if (Renderer.IsDataColumn(_TextColumnName))
            {
                string colName = Renderer.GetColumnName(this._TextColumnName);
                if (colName != string.Empty)
                {
                    previewMapObject[colName] = drawMode == DrawMode.Web ? "А" : Strings.Str_Renderer_Text_DefaultValue;
                    return;
                }
            }
            base.SpecifyPreviewMapObjectRow(previewMapObject, size);
        }

        /// <summary>
        /// Reports empty bounds at this level.
        /// </summary>
        public override RectangleF GetBounds(MapObject mapObject)
        {
            return RectangleF.Empty;
        }

        /// <summary>
        /// Maps the alignment to a StringAlignment and throws for any other enum value. The outline
        /// is stroked first and the fill painted after it, so the fill covers the inner half of the
        /// centred stroke and the bevel shows only around the glyphs. With a size, text is laid out
        /// in a rectangle at the origin; without one, from the origin point. The outline path is
        /// disposed right after stroking, and the fill is drawn through the builder rather than
        /// from that path.
        /// </summary>
        protected void DrawText(Graphics graphics, string text, DrawMode drawMode, SizeF? size = null)
        {
            _TextPathBuilder.SetFont(Font);

            if (TextAlignment == HorizontalTextAlignment.Left)
            {
                _TextPathBuilder.StringAlignment = StringAlignment.Near;
            }
            else if (TextAlignment == HorizontalTextAlignment.Center)
            {
                _TextPathBuilder.StringAlignment = StringAlignment.Center;
            }
            else if (TextAlignment == HorizontalTextAlignment.Right)
            {
                _TextPathBuilder.StringAlignment = StringAlignment.Far;
            }
            else
            {
                throw new Exception();
            }

            _TextPathBuilder.Space = Space / 100f;

            if (_Pen != null)
            {
                GraphicsPath path;
                if (size.HasValue)
                {
                    RectangleF rect = new RectangleF(0, 0, size.Value.Width, size.Value.Height);
                    path = _TextPathBuilder.BuildPath(text, rect);
                }
                else
                {
                    path = _TextPathBuilder.BuildPath(text, new PointF(0, 0));
                }
                this._Pen.Color = GetColorForMode(this._BevelColor, drawMode);
                graphics.DrawPath(this._Pen, path);
                path.Dispose();
            }
            if (_Brush != null)
            {
                this._Brush.Color = GetColorForMode(this._FillColor, drawMode);
                if (size.HasValue)
                {
                    RectangleF rect = new RectangleF(0, 0, size.Value.Width, size.Value.Height);
                    _TextPathBuilder.DrawText(graphics, text, _Brush, rect);
                }
                else
                {
                    _TextPathBuilder.DrawText(graphics, text, _Brush, new PointF(0, 0));
                }
            }
        }

        /// <summary>
        /// Returns the pixel size the label needs. With wrapping on, the calculator picks a layout
        /// from the aspect ratio and minimum length; otherwise it measures a single run. Spacing
        /// below zero is clamped to zero here, and Size.Ceiling rounds up, so 10.2 × 7.6 becomes 11
        /// × 8.
        /// </summary>
        protected Size MeasureText(string text)
        {
            _TextPathBuilder.SetFont(Font);
            _TextPathBuilder.Space = Math.Max(this.Space / 100, 0);

            SizeF size;
            if (this.IsTextWrappingEnabled)
            {
                _TextWrapCalculator.DesiredAspectRatio = this.TextWrappingAspectRatio;
                _TextWrapCalculator.MinLength = this.MinWrapTextLength;
                size = _TextWrapCalculator.CalculateTextLayout(text, _TextPathBuilder);
            }
            else
            {
                size = _TextPathBuilder.Measure(text);
            }
            return Size.Ceiling(size);
        }

        /// <summary>
        /// Strokes a path the caller owns and disposes; it does nothing when no pen exists, because
        /// the bevel colour is transparent, the width is zero or the draw pass is over.
        /// </summary>
        protected void DrawOutline(Graphics graphics, GraphicsPath graphicsPath, DrawMode drawMode)
        {
            if (_Pen == null)
            {
                return;
            }

            this._Pen.Color = GetColorForMode(this._BevelColor, drawMode);
            graphics.DrawPath(_Pen, graphicsPath);
        }

        /// <summary>
        /// Fills a path the caller owns; it does nothing when there is no brush, because the fill
        /// colour has zero alpha or the draw pass is over.
        /// </summary>
        protected void FillPath(Graphics graphics, GraphicsPath graphicsPath, DrawMode drawMode)
        {
            if (_Brush == null)
            {
                return;
            }
            this._Brush.Color = GetColorForMode(this._FillColor, drawMode);
            graphics.FillPath(this._Brush, graphicsPath);
        }

        /// <summary>
        /// Kept for existing callers: outline first, then fill, in the same order and for the same
        /// reason as the newer DrawText.
        /// </summary>
        [Obsolete]
        protected void DrawText(Graphics graphics, System.Drawing.Drawing2D.GraphicsPath graphicsPath, DrawMode drawMode)
        {
            DrawOutline(graphics, graphicsPath, drawMode);
            FillPath(graphics, graphicsPath, drawMode);
        }

        #endregion
    }

    /// <summary>
    /// Класс, обеспечивающий хранение объектов, копируемых в буфер, и копирование/вставку объектов из буфера
    /// </summary>
    [Serializable]
    public class ClipboardCollection
    {
        /// <summary>
        /// Holds clones made in Add, so they stay clean enough to serialize; as a plain field it
        /// goes to the clipboard with the [Serializable] object.
        /// </summary>
        private List<InterMapObject> arrayList;

        #region Static methods

        /// <summary>
        /// True when any stored object's type is the given type or derives from it; false when the
        /// clipboard holds no ClipboardCollection.
        /// </summary>
        public static bool ClipboardContains(Type type)
        {
            ClipboardCollection clipboardCollection = GetClipboardCollection();
            if (clipboardCollection == null) return false;
            foreach (InterMapObject mapObject in clipboardCollection.arrayList)
            {
                if (type.IsAssignableFrom(mapObject.GetType()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the clipboard with security checks off, restoring the earlier flag in finally even
        /// if the read throws. The as cast yields null when the clipboard holds data of another
        /// type.
        /// </summary>
        private static ClipboardCollection GetClipboardCollection()
        {
            ClipboardCollection clipboardCollection = null;
            bool securityOff = SecurityManager.SecurityOff;
            bool skipEvents = InterMapObject.SkipEvents;
            try
            {
                SecurityManager.SecurityOff = true;
                clipboardCollection =
                    Clipboard.GetDataObject().GetData(typeof(ClipboardCollection)) as ClipboardCollection;
            }
            finally
            {
                SecurityManager.SecurityOff = securityOff;
            }
            return clipboardCollection;
        }

        /// <summary>
        /// Returns an empty array, never null, when the clipboard has no collection, so callers can
        /// iterate directly.
        /// </summary>
        public static InterMapObject[] GetObjects(Type type)
        {
            ClipboardCollection clipboardCollection = GetClipboardCollection();
            if (clipboardCollection != null)
                return clipboardCollection.GetObjectsFromClipboard(type);
            else
                return new InterMapObject[0];
        }

        #endregion

        public ClipboardCollection()
        {
            arrayList = new List<InterMapObject>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the list exists before Add clones into
        /// it.
        /// </summary>
        public ClipboardCollection(InterMapObject[] objects) : this()
        {
            Add(objects);
        }

        //добавляет объекты в коллекцию, копируемую в буфер
        //добавляются клоны объектов, так как потом к ним могут быть применены действия среды, в результате которых объекты становятся грязными (dirty)
        //грязные объекты не сериализуются
        public void Add(InterMapObject[] objects)
        {
            // The earlier flag is saved and restored rather than reset to false, so a caller that
            // already had security off keeps it off.
            bool securityOff = SecurityManager.SecurityOff;
            try
            {
                SecurityManager.SecurityOff = true;
                foreach (InterMapObject mapObject in objects)
                {
                    arrayList.Add(mapObject.CreateClone());
                }
            }
            finally
            {
                SecurityManager.SecurityOff = securityOff;
            }
        }

        //помещает объект в буфер
        public void CopyToClipboard()
        {
            // Parents are left out of serialization while the collection goes onto the clipboard,
            // so only the objects themselves are stored. The true argument asks Windows to keep
            // the data after the application exits. In finally SerializeParent is always set back
            // to true, not to its earlier value.
            bool securityOff = SecurityManager.SecurityOff;
            try
            {
                SecurityManager.SecurityOff = true;
                InterMapObject.SerializeParent = false;
                Clipboard.SetDataObject(this, true);
            }
            finally
            {
                InterMapObject.SerializeParent = true;
                SecurityManager.SecurityOff = securityOff;
            }
        }

        /// <summary>
        /// Returns the stored objects themselves, not further clones, for every entry whose type is
        /// the given type or derives from it; the order is the order of Add.
        /// </summary>
        private InterMapObject[] GetObjectsFromClipboard(Type type)
        {
            List<InterMapObject> result = new List<InterMapObject>();
            foreach (InterMapObject mapObject in arrayList)
            {
                if (type.IsAssignableFrom(mapObject.GetType()))
                    result.Add(mapObject);
            }
            return result.ToArray();
        }
    }
}

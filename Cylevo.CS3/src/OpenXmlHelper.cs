/*
 * Builds WordprocessingML pieces with the Open XML SDK: it stores a PNG stream as an image part,
 * builds an inline picture drawing, and finds the numbered paragraph around an element.
 * AddPngImagePart and ConstructDrawingFromImage work as a pair: the relationship id returned by
 * the first becomes the Embed value of the second, and since that id is defined on the main
 * document part, the drawing belongs in that part's content. Sizes go in as centimeters and are
 * converted to EMU.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.IO;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Cylevo.CS3
{
    static partial class OpenXmlHelper
    {
        /// <summary>
        /// Open XML measures drawings in English Metric Units, 914400 per inch, which is 360000 per
        /// centimeter; so 2.5 cm becomes 900000.
        /// </summary>
        public const double EmuPerCentimeter = 360000;

        public static string AddPngImagePart(WordprocessingDocument document, Stream stream)
        {
            // Rewinds so the whole image is copied even if the stream was read before; the stream
            // must therefore be seekable.
            stream.Seek(0, SeekOrigin.Begin);
            MainDocumentPart mainPart = document.MainDocumentPart;
            // The part's content type is fixed as PNG, so the stream must hold PNG data.
            ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Png);
            imagePart.FeedData(stream);
            return mainPart.GetIdOfPart(imagePart);
        }

        public static Drawing ConstructDrawingFromImage(double width, double height, string relationshipId)
        {
            // The cast truncates: 4.2 cm gives 1512000 EMU and any fraction of an EMU is dropped.
            // The same cx and cy go into both the inline Extent and the shape's Extents.
            long cx = (long)(width * EmuPerCentimeter);
            long cy = (long)(height * EmuPerCentimeter);

            // Each drawing built here carries DocProperties Id 1 and the same fixed names,
            // whatever image it shows.
            return new Drawing(
                     new DW.Inline(
                         new DW.Extent() { Cx = cx, Cy = cy },
                         new DW.EffectExtent()
                         {
                             LeftEdge = 0L,
                             TopEdge = 0L,
                             RightEdge = 0L,
                             BottomEdge = 0L
                         },
                         new DW.DocProperties()
                         {
                             Id = (UInt32Value)1U,
                             Name = "Picture 1"
                         },
                         new DW.NonVisualGraphicFrameDrawingProperties(
                             new A.GraphicFrameLocks() { NoChangeAspect = true }),
                         new A.Graphic(
                             new A.GraphicData(
                                 new PIC.Picture(
                                     new PIC.NonVisualPictureProperties(
                                         new PIC.NonVisualDrawingProperties()
                                         {
                                             Id = (UInt32Value)0U,
                                             Name = "New Bitmap Image.jpg"
                                         },
                                         new PIC.NonVisualPictureDrawingProperties()),
                                     new PIC.BlipFill(
                                         new A.Blip(
                                             new A.BlipExtensionList(
                                                 new A.BlipExtension()
                                                 {
                                                     Uri =
                                                       "{28A0092B-C50C-407E-A947-70E740481C1C}"
                                                 })
                                         )
                                         {
                                             // Links the picture to the image part through the
                                             // relationship id from AddPngImagePart.
                                             Embed = relationshipId,
                                             CompressionState =
                                             A.BlipCompressionValues.Print
                                         },
                                         new A.Stretch(
                                             new A.FillRectangle())),
                                     new PIC.ShapeProperties(
                                         new A.Transform2D(
                                             new A.Offset() { X = 0L, Y = 0L },
                                             new A.Extents() { Cx = cx, Cy = cy }),
                                         new A.PresetGeometry(
                                             new A.AdjustValueList()
                                         )
                                         { Preset = A.ShapeTypeValues.Rectangle }))
                             )
                             { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
                     )
                     {
                         // Zero distances leave no gap between the inline picture and the
                         // surrounding text.
                         DistanceFromTop = (UInt32Value)0U,
                         DistanceFromBottom = (UInt32Value)0U,
                         DistanceFromLeft = (UInt32Value)0U,
                         DistanceFromRight = (UInt32Value)0U,
                     });
        }

        /// <summary>
        /// Returns the enclosing paragraph only when its properties contain NumberingProperties,
        /// meaning it is a list item; otherwise null.
        /// </summary>
        public static Paragraph TryFindListParagraph(OpenXmlElement element)
        {
            Paragraph paragraph = GetFirstParent<Paragraph>(element);
            // The paragraph from GetFirstParent is dereferenced directly, so it must not be null
            // here.
            ParagraphProperties paragraphProperties = paragraph.ParagraphProperties;
            if (paragraphProperties == null)
            {
                return null;
            }
            NumberingProperties numberingProperties = paragraphProperties.GetFirstChild<NumberingProperties>();
            if (numberingProperties == null)
            {
                return null;
            }
            return paragraph;
        }
    }
}

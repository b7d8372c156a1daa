/*
 * Decodes the given stream into a bitmap, cuts out the largest centred rectangle of the requested
 * aspect ratio and returns it as a new JPEG stream at quality 90. The crop shape and title are not
 * used. A null or undecodable stream gives null.
 */
using CyleRa.Services;
using SkiaSharp;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ObsaRio.Droid
{
    /// <summary>
    /// The image cropper: crops the picture to the asked aspect ratio around its centre (SkiaSharp, JPEG).
    /// </summary>
    public class AndroidImageCropperService : IImageCropperService
    {
        public async Task<Stream> ShowCropFromFile(Stream imageFile, CropShapeType pCropShapeType, string title = null, int aspectRatioX = 1, int aspectRatioY = 1)
        {
            using SKBitmap original = await Decodifica(imageFile);
            if (original == null)
                return null;

            // For a 4000x3000 picture at 1:1, proporcao is 1. The width 4000 would need a height
            // of 4000, which exceeds 3000, so the size becomes 3000x3000 at x=500, y=0. A zero or
            // negative ratio falls back to the picture's own ratio, which keeps the whole picture.
            double proporcao = aspectRatioX > 0 && aspectRatioY > 0 ? (double)aspectRatioX / aspectRatioY : (double)original.Width / original.Height;
            int largura = original.Width;
            int altura = (int)Math.Round(largura / proporcao);
            if (altura > original.Height)
            {
                altura = original.Height;
                largura = (int)Math.Round(altura * proporcao);
            }

            var area = SKRectI.Create((original.Width - largura) / 2, (original.Height - altura) / 2, largura, altura);
            using var recorte = new SKBitmap(largura, altura);
            // If the subset cannot be extracted, the uncropped original is encoded instead.
            if (!original.ExtractSubset(recorte, area))
                return Codifica(original, 90);

            return Codifica(recorte, 90);
        }

        private static async Task<SKBitmap> Decodifica(Stream pStream)
        {
            if (pStream == null)
                return null;

            // The source is copied to memory and rewound so decoding always starts at position 0,
            // whatever the source stream supports.
            using var memoria = new MemoryStream();
            await pStream.CopyToAsync(memoria);
            memoria.Position = 0;
            return SKBitmap.Decode(memoria);
        }

        private static Stream Codifica(SKBitmap pBitmap, int pQualidade)
        {
            using SKImage imagem = SKImage.FromBitmap(pBitmap);
            using SKData dados = imagem.Encode(SKEncodedImageFormat.Jpeg, pQualidade);
            return new MemoryStream(dados.ToArray());
        }
    }
}

using Godot;
using QRCoder;

namespace Altalor.Ui.Online;

// QR to a texture via QRCoder's module matrix, drawn with Godot's image:
// modules scaled up to reach the minimum size, M correction.
public static class QrCode
{
    private const int QuietZone = 4;

    public static int QuietZoneModules => QuietZone;

    public static ImageTexture Render(string text, int minimumSize, Color dark, Color light)
    {
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);

        var matrix = data.ModuleMatrix;
        var modules = matrix.Count;
        // At least 1 px per module, rounded up so the side reaches minimumSize, e.g. 33 modules
        // and 200 gives 7 px and 231 px.
        var scale = Mathf.Max(1, Mathf.CeilToInt(minimumSize / (float)modules));

        var image = Image.CreateEmpty(modules * scale, modules * scale, false, Image.Format.Rgba8);
        // The whole image starts light, so only dark modules need painting.
        image.Fill(light);
        for (var row = 0; row < modules; row++)
        {
            var bits = matrix[row];
            for (var col = 0; col < modules; col++)
                if (bits[col])
                    image.FillRect(new Rect2I(col * scale, row * scale, scale, scale), dark);
        }
        return ImageTexture.CreateFromImage(image);
    }
}

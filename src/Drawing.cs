using System;
using System.Drawing;

namespace B {

/// <summary>
/// sizes on the table
/// </summary>
public sealed class Dimensions
{
    /// <summary>
    /// card width
    /// </summary>
    public static readonly int a = 71;

    /// <summary>
    /// card height
    /// </summary>
    public static readonly int b = 96;

    /// <summary>
    /// the score sheet
    /// </summary>
    public static Rectangle ScoreSheet;
}

/// <summary>
/// small text
/// </summary>
public sealed class Metrics
{
    public static readonly Font i = new Font( FontFamily.GenericSansSerif, 8.25f );
}

/// <summary>
/// names of the seats
/// </summary>
public sealed class ResourceCache
{
    public static readonly Font NameFont = new Font( FontFamily.GenericSansSerif, 9f, FontStyle.Bold );
}

/// <summary>
/// writes text centred into boxes
/// </summary>
public class CardPainter
    : IDisposable
{
    private Graphics graphics;
    private StringFormat format = new StringFormat();

    public CardPainter( Graphics graphics )
    {
        this.graphics = graphics;
        format.Alignment = StringAlignment.Center;
        format.LineAlignment = StringAlignment.Center;
    }

    public void DrawText( string text, Color color, Font font, Rectangle box )
    {
        using ( SolidBrush brush = new SolidBrush( color ) )
            graphics.DrawString( text, font, brush, box, format );
    }

    public void Dispose()
    {
        format.Dispose();
    }
}

}

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace B {

/// <summary>
/// one playing card
/// </summary>
public class Card
{
    #region members

    /// <summary>
    /// suit, 1 to 4 (4 is hearts)
    /// </summary>
    public int P;

    /// <summary>
    /// rank, from 1 (lowest) up to the ranks per suit of the deck (highest)
    /// </summary>
    public int O;

    /// <summary>
    /// face up
    /// </summary>
    public bool FaceUp;

    /// <summary>
    /// draws a card over a stack
    /// </summary>
    public static readonly Overlay StackOverlay = new Overlay();

    private static readonly string[] rankNames = { "", "7", "8", "9", "10", "J", "Q", "K", "A" };

    #endregion

    #region constructor

    public Card( int suit, int rank )
    {
        P = suit;
        O = rank;
    }

    #endregion

    #region methods

    /// <summary>
    /// a new bitmap of the card's face; the caller disposes it
    /// </summary>
    public Bitmap Face
    {
        get
        {
            Bitmap face = new Bitmap( Dimensions.a, Dimensions.b );
            using ( Graphics graphics = Graphics.FromImage( face ) )
            using ( Font font = new Font( FontFamily.GenericSansSerif, 11f, FontStyle.Bold ) )
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.Clear( Color.White );
                graphics.DrawRectangle( Pens.DimGray, 0, 0, Dimensions.a - 1, Dimensions.b - 1 );
                Brush brush = IsRed( P ) ? Brushes.Red : Brushes.Black;
                graphics.DrawString( O < rankNames.Length ? rankNames[O] : O.ToString(), font, brush, 2f, 2f );
                DrawSign( graphics, P, new Rectangle( 5, 22, 12, 12 ) );
                DrawSign( graphics, P, new Rectangle( Dimensions.a - 40, Dimensions.b - 44, 32, 32 ) );
            }
            return face;
        }
    }

    /// <summary>
    /// the colours of the table and the score sheet
    /// </summary>
    public static Color ColorOf( Part part )
    {
        switch ( part )
        {
        case Part.Text:
            return Color.White;
        case Part.Border:
            return Color.Gainsboro;
        case Part.Counter:
            return Color.Yellow;
        case Part.Highlight:
            return Color.Khaki;
        case Part.Table:
            return Color.FromArgb( 0, 90, 0 );
        default:
            return Color.LightSalmon;
        }
    }

    /// <summary>
    /// draws the sign of a suit into box
    /// </summary>
    internal static void DrawSign( Graphics graphics, int suit, Rectangle box )
    {
        using ( SolidBrush brush = new SolidBrush( IsRed( suit ) ? Color.Red : Color.Black ) )
        {
            float x = box.X, y = box.Y, w = box.Width, h = box.Height;
            switch ( suit )
            {
            case 2:
                graphics.FillPolygon( brush, new PointF[] {
                    new PointF( x + w / 2, y ), new PointF( x + w * 0.9f, y + h / 2 ),
                    new PointF( x + w / 2, y + h ), new PointF( x + w * 0.1f, y + h / 2 ) } );
                break;
            case 3:
                graphics.FillEllipse( brush, x + w * 0.3f, y, w * 0.4f, h * 0.4f );
                graphics.FillEllipse( brush, x, y + h * 0.35f, w * 0.4f, h * 0.4f );
                graphics.FillEllipse( brush, x + w * 0.6f, y + h * 0.35f, w * 0.4f, h * 0.4f );
                graphics.FillRectangle( brush, x + w * 0.45f, y + h * 0.3f, w * 0.1f, h * 0.7f );
                break;
            default:
                // Hearts, and spades drawn as a heart upside down with a stem.
                GraphicsState saved = graphics.Save();
                if ( suit == 1 )
                {
                    graphics.FillRectangle( brush, x + w * 0.45f, y + h * 0.5f, w * 0.1f, h * 0.5f );
                    graphics.TranslateTransform( 0f, 2 * y + h * 0.85f );
                    graphics.ScaleTransform( 1f, -1f );
                }
                graphics.FillEllipse( brush, x, y, w * 0.55f, h * 0.55f );
                graphics.FillEllipse( brush, x + w * 0.45f, y, w * 0.55f, h * 0.55f );
                graphics.FillPolygon( brush, new PointF[] {
                    new PointF( x + w * 0.03f, y + h * 0.38f ), new PointF( x + w * 0.97f, y + h * 0.38f ),
                    new PointF( x + w / 2, y + h * 0.85f ) } );
                graphics.Restore( saved );
                break;
            }
        }
    }

    private static bool IsRed( int suit )
    {
        return suit == 2 || suit == 4;
    }

    #endregion

    #region enumerations

    /// <summary>
    /// parts of the table that have a colour of their own
    /// </summary>
    public enum Part
    {
        Text,
        Border,
        Counter,
        Highlight,
        Table,
        Negative
    }

    /// <summary>
    /// image attributes that draw a card slightly transparent over a stack
    /// </summary>
    public sealed class Overlay
    {
        public readonly ImageAttributes Attributes = new ImageAttributes();

        internal Overlay()
        {
            ColorMatrix matrix = new ColorMatrix();
            matrix.Matrix33 = 0.85f;
            Attributes.SetColorMatrix( matrix );
        }
    }

    #endregion
}

}

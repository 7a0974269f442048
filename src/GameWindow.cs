using System;
using System.Drawing;
using System.Windows.Forms;

using B;
using D;

namespace H {

/// <summary>
/// the main window: the table, and after each deal the score sheet
/// </summary>
public class GameWindow
    : Form
{
    #region members

    private CardGameBase game;
    private PictureBox scores = new PictureBox();

    #endregion

    #region constructor

    public GameWindow( CardGameBase game )
    {
        this.game = game;
        Text = Application.ProductName;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        ClientSize = game.Size;
        scores.Size = game.Size;
        scores.Visible = false;
        scores.Click += OnScoresClick;
        Controls.Add( scores );
        Controls.Add( game );
        DisplayManager.shown = game;
        game.DealOver += OnDealOver;
        game.NewDeal();
    }

    #endregion

    #region methods

    /// <summary>
    /// the score view: the sheet, then the won piles and their counters
    /// </summary>
    internal Bitmap RenderScores()
    {
        Bitmap sheet = new Bitmap( game.Width, game.Height );
        using ( Graphics graphics = Graphics.FromImage( sheet ) )
        {
            graphics.Clear( game.BackColor );
            game.PaintBackground( graphics );
            game.PaintBoard( graphics );
        }
        return sheet;
    }

    private void OnDealOver( object sender, EventArgs args )
    {
        if ( scores.Image != null )
            scores.Image.Dispose();
        scores.Image = RenderScores();
        scores.Visible = true;
        scores.BringToFront();
    }

    private void OnScoresClick( object sender, EventArgs args )
    {
        if ( game.NewDeal() )
            scores.Visible = false;
    }

    #endregion

    #region enumerations

    /// <summary>
    /// the phase of the game, Ready the lowest
    /// </summary>
    [Flags]
    public enum GamePhase
    {
        Ready = 0,
        Playing = 1,
        Bidding = 2,
        Started = 4
    }

    /// <summary>
    /// repaints the game and draws suit signs
    /// </summary>
    public sealed class DisplayManager
    {
        internal static Control shown;

        /// <summary>
        /// repaints the game
        /// </summary>
        public static void Repaint()
        {
            if ( shown != null )
                shown.Invalidate();
        }

        /// <summary>
        /// a new small bitmap of the suit's sign on back
        /// </summary>
        public static Bitmap SuitSign( int suit, Color back )
        {
            Bitmap sign = new Bitmap( 14, 14 );
            using ( Graphics graphics = Graphics.FromImage( sign ) )
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.Clear( back );
                Card.DrawSign( graphics, suit, new Rectangle( 1, 1, 12, 12 ) );
            }
            return sign;
        }
    }

    #endregion
}

/// <summary>
/// buttons of the contract panels, and the match result
/// </summary>
public sealed class HandRenderer
{
    /// <summary>
    /// a button for the contract panels
    /// </summary>
    public static Control CreateButton( string text, bool enabled, int width )
    {
        Button button = new Button();
        button.Text = text;
        button.Enabled = enabled;
        button.Size = new Size( width, 24 );
        return button;
    }

    /// <summary>
    /// writes the match result: 0 won, 1 lost
    /// </summary>
    public static void DrawResult( CardPainter painter, int result, Rectangle box )
    {
        painter.DrawText(
            CardGameBase.W( 23 + result ),
            Card.ColorOf( result == 0 ? Card.Part.Highlight : Card.Part.Negative ),
            ResourceCache.NameFont,
            box
        );
    }
}

}

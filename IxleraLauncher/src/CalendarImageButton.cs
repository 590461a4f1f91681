/*
 * Paints a button as an image scaled to fill it, under a translucent black layer, with a title and
 * optional subtitle drawn as black-outlined text and a border when hovered, bordered or focused.
 * Mouse enter and leave set the hover flag and repaint, and the paint pass reads that flag to
 * choose the layer's opacity and whether to draw the border.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class CalendarImageButton : Button {
    public Image Artwork;
    bool hover;
    public CalendarImageButton() {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }
    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hover=true; Invalidate(); }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hover=false; Invalidate(); }
    /// <summary>
    /// Turns the text into a path, converting points to pixels with DpiY/72 because AddString takes
    /// an em size in world units; for example 10 pt at 96 DPI becomes about 13.3. The 3-pixel
    /// round-joined black stroke is drawn before the fill, so the fill covers its inner half and
    /// leaves an outline.
    /// </summary>
    void OutlinedText(Graphics g,string text,Font font,RectangleF bounds,Color color) {
        using (var format=new StringFormat { Alignment=StringAlignment.Center, LineAlignment=StringAlignment.Center, Trimming=StringTrimming.EllipsisWord })
        using (var path=new GraphicsPath()) using (var outline=new Pen(Color.Black,3) { LineJoin=LineJoin.Round })
        using (var fill=new SolidBrush(color)) { path.AddString(text,font.FontFamily,(int)font.Style,font.SizeInPoints*g.DpiY/72f,bounds,format); g.DrawPath(outline,path); g.FillPath(fill,path); }
    }
    protected override void OnPaint(PaintEventArgs e) {
        var g=e.Graphics; g.SmoothingMode=SmoothingMode.AntiAlias;
        if(Artwork!=null) {
            // Max of the two ratios makes the image cover the whole button and crop any overflow;
            // for example a 200x100 image on a 100x100 button gets scale 1 and is drawn 200 wide
            // at x = -50.
            var scale=Math.Max(Width/(float)Artwork.Width,Height/(float)Artwork.Height);
            var w=Artwork.Width*scale; var h=Artwork.Height*scale;
            g.DrawImage(Artwork,(Width-w)/2,(Height-h)/2,w,h);
        }
        // A black veil makes the title remain legible without hiding the artwork.
        using (var veil=new SolidBrush(Color.FromArgb(hover?22:55,0,0,0))) g.FillRectangle(veil,ClientRectangle);
        // Only the first newline splits, so line one is the title and everything after it,
        // including any further newlines, becomes the subtitle.
        var parts=Text.Split(new[]{'\n'},2);
        using (var title=new Font("Segoe UI",10,FontStyle.Bold))
        using (var subtitle=new Font("Segoe UI",8.5f,FontStyle.Bold)) {
            OutlinedText(g,parts[0],title,new RectangleF(4,3,Width-8,21),Color.White);
            if(parts.Length>1) OutlinedText(g,parts[1],subtitle,new RectangleF(5,27,Width-10,Height-30),Color.FromArgb(255,223,154));
        }
        // Any FlatAppearance.BorderSize above zero draws the same 2-pixel border, so the
        // configured size never changes its width.
        if(hover || FlatAppearance.BorderSize>0 || Focused) using (var pen=new Pen(Color.FromArgb(255,218,138),2)) g.DrawRectangle(pen,1,1,Width-3,Height-3);
    }
}

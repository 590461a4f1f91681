/*
 * Draws a horizontal divider made of two one-pixel lines that fade in from the outer edges toward
 * a 70-pixel gap at the center, with an optional image centered in that gap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class IxleraDivider : Control {
    public Image Artwork;
    public IxleraDivider() { SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true); }
    protected override void OnPaint(PaintEventArgs e) {
        var g=e.Graphics; var center=Width/2f; var mid=Height/2f;
        // Each gradient spans only its own segment, so the left line is transparent at the outer
        // edge and full color beside the gap, and the right line mirrors it.
        using (var left=new LinearGradientBrush(new PointF(0,mid),new PointF(center-35,mid),Color.Transparent,Color.FromArgb(69,200,255)))
        using (var right=new LinearGradientBrush(new PointF(center+35,mid),new PointF(Width,mid),Color.FromArgb(69,200,255),Color.Transparent)) {
            using (var pen=new Pen(left,1)) g.DrawLine(pen,0,mid,center-35,mid);
            using (var pen=new Pen(right,1)) g.DrawLine(pen,center+35,mid,Width,mid);
        }
        if(Artwork!=null) {
            // Contain the full mark in its budget.
            var scale=Math.Min(52/(float)Artwork.Width,56/(float)Artwork.Height);
            // For example, a 104x56 image gets scale min(0.5, 1) = 0.5 and is drawn 52x28, so here
            // the width sets the limit and the aspect ratio is kept.
            var w=Artwork.Width*scale; var h=Artwork.Height*scale;
            g.InterpolationMode=InterpolationMode.HighQualityBicubic;
            g.DrawImage(Artwork,center-w/2,mid-h/2,w,h);
        }
    }
}

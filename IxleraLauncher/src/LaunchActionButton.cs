/*
 * Paints a button as a polygon, either a hexagon pointed at both ends or a shape with a slanted
 * upper-left corner. It also sets the control's Region to that shape, so both painting and clicks
 * stay inside it. The mouse and enabled handlers track hover and press state and each requests a
 * repaint. The paint pass then picks the gradient colors, rail color and a one-pixel text shift
 * from that state.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class LaunchActionButton : Button {
    readonly bool pointed; bool hover; bool pressed;
    public LaunchActionButton(bool pointedEnds) {
        pointed=pointedEnds;
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }
    /// <summary>
    /// Builds the outline inset by the given amount on every side; right and bottom subtract 1 so
    /// that inset 0 reaches the last pixel. The notch is 13% of the width capped at 25, so a
    /// 100-wide button gets 13 and a 300-wide one gets 25. The caller disposes the returned path.
    /// </summary>
    GraphicsPath Outline(float inset) {
        float left=inset,top=inset,right=Width-1-inset,bottom=Height-1-inset;
        var notch=Math.Min(25,Width*.13f); var mid=(top+bottom)/2;
        var path=new GraphicsPath();
        path.AddPolygon(pointed ? new[]{new PointF(left,mid),new PointF(left+notch,top),new PointF(right-notch,top),
            new PointF(right,mid),new PointF(right-notch,bottom),new PointF(left+notch,bottom)} :
            new[]{new PointF(left+notch,top),new PointF(right,top),new PointF(right,bottom),new PointF(left,bottom)});
        return path;
    }
    protected override void OnResize(EventArgs e) {
        base.OnResize(e);
        // At tiny sizes the previous Region is simply kept.
        if(Width<4 || Height<4) return;
        // The old region is disposed only after the new one is assigned, so the control never
        // holds a disposed region.
        using (var path=Outline(0)) { var old=Region; Region=new Region(path); if(old!=null) old.Dispose(); }
    }
    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hover=true; Invalidate(); }
    /// <summary>
    /// Leaving also clears pressed, so dragging off with the button held drops the pressed look.
    /// </summary>
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hover=false; pressed=false; Invalidate(); }
    protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); pressed=e.Button==MouseButtons.Left; Invalidate(); }
    protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); pressed=false; Invalidate(); }
    protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }
    protected override void OnPaint(PaintEventArgs e) {
        var g=e.Graphics; g.SmoothingMode=SmoothingMode.AntiAlias;
        var top=pointed?Color.FromArgb(28,67,90):Color.FromArgb(20,43,61);
        var bottom=Color.FromArgb(7,23,38);
        // Pressed colors are assigned after hover colors, so they win when both apply, and unlike
        // hover they do not check Enabled.
        if(Enabled && hover) { top=Color.FromArgb(35,103,133); bottom=Color.FromArgb(13,46,66); }
        if(pressed) { top=Color.FromArgb(9,28,43); bottom=Color.FromArgb(22,65,87); }
        using (var path=Outline(1)) using (var fill=new LinearGradientBrush(ClientRectangle,top,bottom,90))
        using (var rail=new Pen(Enabled && hover ? Color.FromArgb(117,228,255) : (pointed?Color.FromArgb(231,189,111):Color.FromArgb(94,135,157)),1.4f)) {
            g.FillPath(fill,path); g.DrawPath(rail,path);
        }
        using (var inner=Outline(4)) using (var pen=new Pen(Color.FromArgb(pointed?100:50,231,189,111),1)) g.DrawPath(pen,inner);
        // The text rectangle moves down 1 pixel while pressed, and its side insets differ by shape
        // so the label stays clear of the pointed or slanted ends.
        var textRect=new Rectangle(pointed?22:26,pressed?1:0,Width-(pointed?44:30),Height);
        TextRenderer.DrawText(g,Text,Font,textRect,Enabled?ForeColor:Color.FromArgb(126,143,155),TextFormatFlags.HorizontalCenter|TextFormatFlags.SingleLine|TextFormatFlags.VerticalCenter);
        if(Focused && ShowFocusCues) ControlPaint.DrawFocusRectangle(g,new Rectangle(30,10,Width-60,Height-20),ForeColor,bottom);
    }
}

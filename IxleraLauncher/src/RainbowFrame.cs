/*
 * Animates a rainbow comet around a thin rectangular rail, inside a control whose Region is only
 * an 8-pixel border, so anything beneath the interior shows through. While SetActive(true) is in
 * effect, a timer invalidates the control every 15 ms. Each paint derives the comet head from a
 * stopwatch, or from PreviewTime when it is zero or more, so the speed does not depend on the tick
 * rate. At maps a distance along the rail to a point. The paint pass splits the comet at the rail
 * corners and paints each straight piece with a color blend.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

public class RainbowFrame : Control {
    readonly Stopwatch clock = Stopwatch.StartNew();
    readonly Timer timer = new Timer { Interval = 15 };
    /// <summary>
    /// Any negative value uses the live clock; zero or above freezes the animation at that many
    /// seconds.
    /// </summary>
    public double PreviewTime = -1;
    public RainbowFrame() {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        TabStop = false;
        timer.Tick += (s,e) => Invalidate();
    }
    /// <summary>
    /// A Windows Forms Timer starts disabled, so nothing animates until this is called with true.
    /// </summary>
    public void SetActive(bool active) { timer.Enabled = active; }
    protected override void OnResize(EventArgs e) {
        base.OnResize(e);
        var region = new Region(ClientRectangle);
        // If either dimension is 16 pixels or less, the region stays the full rectangle.
        if(Width>16 && Height>16) region.Exclude(new Rectangle(8,8,Width-16,Height-16));
        var old = Region; Region = region; if(old!=null) old.Dispose();
    }
    /// <summary>
    /// Left empty because OnPaint fills its own background inside the clip.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e) { }
    /// <summary>
    /// Converts a hue to RGB at full saturation and value: the hue is wrapped into 0 to 360, and
    /// its 60-degree sector decides which channel is full, which is partial and which is zero. For
    /// example, hue 90 gives r = 0.5, g = 1, b = 0.
    /// </summary>
    static Color Rainbow(double h, int alpha) {
        h %= 360; if(h<0) h+=360;
        var c = 1.0; var x = c*(1-Math.Abs((h/60.0)%2-1));
        double r=0,g=0,b=0;
        if(h<60){r=c;g=x;} else if(h<120){r=x;g=c;} else if(h<180){g=c;b=x;}
        else if(h<240){g=x;b=c;} else if(h<300){r=x;b=c;} else {r=c;b=x;}
        return Color.FromArgb(alpha,(int)(r*255),(int)(g*255),(int)(b*255));
    }
    /// <summary>
    /// Walks clockwise along the rail, 3.5 pixels inside the edges, starting at the top-left: top,
    /// right, bottom, then left. The distance wraps into one lap of 2*(w+h). For example, on a
    /// 107x57 control w = 100 and h = 50, so distance 120 lands on the right side at (103.5, 23.5).
    /// </summary>
    PointF At(double distance) {
        var w=Width-7.0; var h=Height-7.0; var total=2*(w+h);
        distance%=total; if(distance<0) distance+=total;
        if(distance<w) return new PointF((float)(3.5+distance),3.5f);
        distance-=w;
        if(distance<h) return new PointF(Width-3.5f,(float)(3.5+distance));
        distance-=h;
        if(distance<w) return new PointF((float)(Width-3.5-distance),Height-3.5f);
        distance-=w;
        return new PointF(3.5f,(float)(Height-3.5-distance));
    }
    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);
        if(Width<20 || Height<20) return;
        e.Graphics.SetClip(Region,CombineMode.Intersect);
        using (var background=new SolidBrush(Color.FromArgb(7,17,30))) e.Graphics.FillRectangle(background,ClientRectangle);
        e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;
        using (var rail=new Pen(Color.FromArgb(111,94,61),1)) e.Graphics.DrawRectangle(rail,3,3,Width-7,Height-7);
        // This equals 2*(w+h) with the w and h used by At, so both work with the same lap length.
        var perimeter=2*(Width+Height-14);
        var elapsed=PreviewTime>=0?PreviewTime:clock.Elapsed.TotalSeconds;
        // One lap takes 13 seconds, and at time zero the head sits 52% of the width along the top.
        var head=(elapsed/13.0*perimeter+Width*.52)%perimeter;
        // The comet gets extra points at every rail joint. Its gradient then
        // covers a constant distance instead of artificially speeding through
        // corners, like circling a conventional rectangular track.
        var length=perimeter*.24;
        // Adding one perimeter keeps start positive, and end can approach two perimeters, so the
        // corners are mapped over three laps.
        var start=head-length+perimeter;
        var end=head+perimeter;
        var distances=new List<double>{start,end};
        var w=Width-7.0; var h=Height-7.0;
        var corners=new double[]{0,w,w+h,2*w+h,perimeter};
        for(var loop=0;loop<3;loop++) foreach(var corner in corners) { var mapped=corner+loop*perimeter; if(mapped>start && mapped<end) distances.Add(mapped); }
        // Distinct removes a corner that coincides with start or end, and sorting puts the segment
        // boundaries in path order.
        distances=distances.Distinct().OrderBy(x=>x).ToList();
        for(var i=0;i<distances.Count-1;i++) {
            var from=distances[i]; var to=distances[i+1]; if(to-from<.01) continue;
            var a=At(from); var b=At(to);
            using (var rainbow=new LinearGradientBrush(a,b,Color.Transparent,Color.White)) {
                var colors=new ColorBlend(33);
                for(var s=0;s<33;s++) {
                    // m is the position along the comet, from 0 at the tail to 1 at the head. The
                    // smoothstep m*m*(3-2m) fades the alpha from 0 to 235, and the hue runs from
                    // 310 at the tail to 0 at the head. For m = 0.5, fade is 0.5, alpha is 117 and
                    // hue is 155.
                    var ratio=s/32.0; var m=(from+(to-from)*ratio-start)/length; var fade=m*m*(3-2*m);
                    colors.Positions[s]=(float)ratio;
                    colors.Colors[s]=Rainbow((1-m)*310,(int)(235*fade));
                }
                rainbow.InterpolationColors=colors;
                using (var pen=new Pen(rainbow,1.15f)) e.Graphics.DrawLine(pen,a,b);
            }
        }
        // The head gets a faint 4-pixel glow with a 1.6-pixel bright dot drawn on top.
        var center=At(head);
        using (var glow=new SolidBrush(Color.FromArgb(42,210,245,255))) e.Graphics.FillEllipse(glow,center.X-2,center.Y-2,4,4);
        using (var spark=new SolidBrush(Color.FromArgb(255,240,252,255))) e.Graphics.FillEllipse(spark,center.X-.8f,center.Y-.8f,1.6f,1.6f);
    }
    /// <summary>
    /// The timer is disposed with the control so that its ticks stop invalidating it.
    /// </summary>
    protected override void Dispose(bool disposing) { if(disposing) timer.Dispose(); base.Dispose(disposing); }
}

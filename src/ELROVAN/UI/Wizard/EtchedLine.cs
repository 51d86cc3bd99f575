using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ELROVAN.UI.Wizard
{
    /// <summary>
    /// Edge of an <see cref="EtchedLine"/> along which the line is drawn.
    /// </summary>
    public enum EtchEdge
    {
        Top,
        Bottom
    }

    /// <summary>
    /// User Control Etched Line
    /// </summary>
    public class EtchedLine : UserControl
    {
        /// <summary>
        /// Constructor for <see cref="EtchedLine"/>
        /// </summary>
        public EtchedLine()
        {
            InitializeComponent();

            SetStyle(ControlStyles.Selectable, false);
        }

        #region Disposal Code

        private System.ComponentModel.Container components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
                components.Dispose();
            
            base.Dispose( disposing );
		}

        #endregion

        private Color _darkColor = SystemColors.ControlDark;
        private Color _lightColor = SystemColors.ControlLightLight;
        private EtchEdge _edge;

        /// <summary>
        /// Dark line color of <see cref="EtchedLine"/>
        /// </summary>
        [Category("Appearance")]
        private Color DarkColor
        {
            get { return _darkColor; }
            set
            {
                _darkColor = value;
                Refresh();
            }
        }

        /// <summary>
        /// Light line color of <see cref="EtchedLine"/>
        /// </summary>
        [Category("Appearance")]
        private Color LightColor
        {
            get { return _lightColor; }
            set
            {
                _lightColor = value;
                Refresh();
            }
        }

        /// <summary>
        /// Edge of <see cref="EtchedLine"/>
        /// </summary>
        [Category("Appearance")]
        public EtchEdge Edge
        {
            get { return _edge; }
            set
            {
                _edge = value;
                Refresh();
            }
        }

        #region Private Methods

        private void InitializeComponent()
        {
            // 
            // EtchedLine
            // 
            this.Name = "EtchedLine";
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int y = _edge == EtchEdge.Top ? 0 : Height - 2;
            using (Pen dark = new Pen(DarkColor))
            using (Pen light = new Pen(LightColor))
            {
                e.Graphics.DrawLine(dark, 0, y, Width, y);
                e.Graphics.DrawLine(light, 0, y + 1, Width, y + 1);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Refresh();
        }

        #endregion Private Methods
    }
}

/*
 * A help window made of one label that fills the form. The constructor builds it completely, so
 * callers only need to create and show it; nothing is read from settings or the controller.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ASCOM.GeminiFocuserPro
{
    /// <summary>
    /// The help window that the setup dialog's "Click For Help" link opens.
    /// </summary>
    public class NeedHelp : Form
    {
        public NeedHelp()
        {
            // Docking to Fill with 10 pixels of padding makes the label take the whole client area
            // inside a margin. Its text therefore resizes with the window instead of keeping a
            // fixed label size.
            Label text = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10),
                Text = "Com Port: the serial port of the focuser controller.\n\n" +
                       "Scope: the position and the maximum steps; with Update On Connect they are sent to the controller when connecting.\n\n" +
                       "Motor: reverse direction and coil power (Heating); with Update On Connect they are sent when connecting.\n\n" +
                       "Backlash: OUT compensation and the IN and OUT steps (0-255); with Update On Connect they are sent when connecting.\n\n" +
                       "Each value is kept as soon as its field is left."
            };
            Controls.Add(text);
            // The client size is fixed here, but the border style is left at its default, so the
            // user can still resize the window.
            ClientSize = new Size(420, 260);
            Name = "NeedHelp";
            Text = "Gemini Focuser Pro ASCOM help";
        }
    }
}

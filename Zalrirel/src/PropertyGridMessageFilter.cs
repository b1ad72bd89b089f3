/*
 * Turns raw left and right mouse-up messages and key-down messages aimed at one control into
 * MouseEventArgs or KeyEventArgs and passes them to the supplied handlers. It sees messages only
 * after being added with Application.AddMessageFilter. Only a key handler's SuppressKeyPress can
 * stop a message.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Security.Permissions;
using System.Windows.Forms;
namespace Zalrirel
{
    public class PropertyGridMessageFilter : IMessageFilter
    {
        public Control Control;
        public MouseEventHandler MouseUp;
        public KeyEventHandler KeyPress;
        public PropertyGridMessageFilter(Control c, MouseEventHandler meh, KeyEventHandler kpeh)
        {
            Control = c; MouseUp = meh; KeyPress = kpeh;            
        }

        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            // A disposed control has no usable handle, so nothing is handled for it.
            if(!Control.IsDisposed)
            {
                if(m.HWnd == Control.Handle && MouseUp != null)
                {
                    MouseButtons btn = MouseButtons.None;
                    Keys key = Keys.None;
                    switch(m.Msg)
                    {
                        case 0x0202://left mouse up
                            btn = MouseButtons.Left;
                            break;
                        case 0x0205:          //Right Mouse Button Up
                            btn = MouseButtons.Right;
                            break;
                        case 0x0100://Key Down
                            // Keys.Next only marks that a key message arrived, and the real key
                            // code comes from WParam below.
                            key = Keys.Next;
                            break;


                    }
                    if(btn != MouseButtons.None)
                    {
                        // LParam packs client x in its low 16 bits and y above them, so 0x00140032
                        // gives x 50 and y 20.
                        MouseEventArgs e = new MouseEventArgs(btn, 1, (int)m.LParam & 0xFFFF,
                            (int)m.LParam >> 16, 0);
                        MouseUp(Control, e);

                    }
                    if(key != Keys.None)
                    {
                        KeyEventArgs e = new KeyEventArgs((Keys)(int)m.WParam);
                        KeyPress(Control, e);

                        // Returning true drops the message, so the control never sees the key.
                        return e.SuppressKeyPress;
                    }
                }

                
                
            }

            
            
            return false;

        }

        

        
    }

    
}

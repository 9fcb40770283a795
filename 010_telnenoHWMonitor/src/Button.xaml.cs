/*
 * Makes an image-based button with three pictures (normal, hover and pressed) and switches among
 * them as the mouse enters, presses, releases and leaves the image. Update picks the picture from
 * the current state and shows the normal one whenever the button is disabled. A press raises the
 * static Click2 event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System;
using System.Diagnostics.CodeAnalysis;

namespace telneno.HWMonitor
{
    public partial class Button : UserControl
    {
        /// <summary>
        /// Normal is the enum's default value, so a new button starts in Normal.
        /// </summary>
        public enum ButtonState { Normal = 0, Down = 1, Over = 2 }

        private ButtonState eButtonState;
        private bool bEnabled = true;

        private ImageSource oImgDown;
        private ImageSource oImgNormal;
        private ImageSource oImgOver;

        /// <summary>
        /// Static, so handlers receive presses from every Button instance and must tell them apart
        /// by sender.
        /// </summary>
        public static event EventHandler Click2;
        
        public Button()
        {
            this.InitializeComponent();
        }

        public ImageSource ImgNormal
        {
            get
            {
                return oImgNormal;
            }
            set
            {
                // Only the normal image redraws at once; the hover and pressed images take effect
                // at the next state change.
                oImgNormal = value;
                Update();
            }
        }

        public ImageSource ImgOver
        {
            get
            {
                return oImgOver;
            }
            set
            {
                oImgOver = value;
            }
        }

        public ImageSource ImgDown
        {
            get
            {
                return oImgDown;
            }
            set
            {
                oImgDown = value;
            }
        }

        /// <summary>
        /// Setting this does not redraw; the image follows the new value on the next Update call.
        /// </summary>
        public bool Enable
        {
            get
            {
                return bEnabled;
            }
            set
            {
                bEnabled = value; 
            }
        }

        /// <summary>
        /// Same transition as MouseEnter, so a button still in Normal while the pointer moves over
        /// it switches to the hover image.
        /// </summary>
        private void m_oImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (eButtonState == ButtonState.Normal)
            {
                eButtonState = ButtonState.Over;
                this.Update();
            }
        }

        private void m_oImage_MouseEnter(object sender, MouseEventArgs e)
        {
            if (eButtonState == ButtonState.Normal)
            {
                eButtonState = ButtonState.Over;
                this.Update();
            }
        }

        /// <summary>
        /// Click fires on press, not on release, and not while the button is disabled. The Down
        /// guard stops a repeated MouseDown from raising it twice.
        /// </summary>
        private void m_oImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (bEnabled && eButtonState != ButtonState.Down)
            {
                eButtonState = ButtonState.Down;
                this.Update();
                this.OnClick(new EventArgs());
            }
        }

        private void m_oImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // After a release the pointer is still over the image, so Down returns to Over rather
            // than Normal.
            if (eButtonState != ButtonState.Over)
            {
                eButtonState = ButtonState.Over;
                this.Update();
            }
        }

        private void m_oImage_MouseLeave(object sender, MouseEventArgs e)
        {
            if (eButtonState != ButtonState.Normal)
            {
                eButtonState = ButtonState.Normal;
                this.Update();
            }
        }

        /// <summary>
        /// A disabled button always shows the normal image, whatever eButtonState holds.
        /// </summary>
        public void Update()
        {
            if (bEnabled == false)
            {
                m_oImage.Source = oImgNormal;
                return;
            }

            switch (eButtonState)
            { 
                case ButtonState.Down:
                    m_oImage.Source = oImgDown;
                    break;
                case ButtonState.Over:
                    m_oImage.Source = oImgOver;
                    break;
                default:
                    m_oImage.Source = oImgNormal;
                    break;
            }
            
        }

        private void OnClick(EventArgs e)
        {
            if (Click2 != null)
                Button.Click2(this, e);
        }
    }
}

// Stand-in for the Microsoft.Web.WebView2.WinForms.WebView2 control (Microsoft Edge WebView2).
// The real control needs the Edge runtime and fails under Mono, so this plain control only shows
// the local path of the video set in Source, so the user sees which file is selected.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Label, ISupportInitialize
    {
        private Uri? _source;

        public WebView2()
        {
            BackColor = Color.Black;
            ForeColor = Color.White;
            TextAlign = ContentAlignment.MiddleCenter;
        }

        public Uri? Source
        {
            get => _source;
            set
            {
                _source = value;
                Text = value == null ? "" : value.IsFile ? value.LocalPath : value.ToString();
            }
        }

        public void BeginInit() { }

        public void EndInit() { }
    }
}

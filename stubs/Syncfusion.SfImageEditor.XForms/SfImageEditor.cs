// Stand-in for Syncfusion's SfImageEditor (assembly Syncfusion.SfImageEditor.XForms), which no
// registry here serves: only the members that ZenbeRo uses, built from standard Xamarin.Forms views.
// It shows its Source; with the toolbar visible, a "Salva" button raises ImageSaving with the
// image's bytes, and ImageSaved unless a handler cancelled the save.
using System;
using System.IO;
using System.Threading;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public enum PanningMode { SingleFinger, TwoFinger }

    public class ToolbarSettings : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ToolbarSettings), true);

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public Stream Stream { get; set; }
    }

    public class ImageSavedEventArgs : EventArgs
    {
    }

    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty ToolbarSettingsProperty =
            BindableProperty.Create(nameof(ToolbarSettings), typeof(ToolbarSettings), typeof(SfImageEditor), null);

        readonly Image immagine = new Image();
        readonly Button salva = new Button { Text = "Salva" };

        public event EventHandler<ImageSavingEventArgs> ImageSaving;
        public event EventHandler<ImageSavedEventArgs> ImageSaved;

        public SfImageEditor()
        {
            SyncfusionLicenseProvider.ValidateLicense();
            ToolbarSettings = new ToolbarSettings();
            salva.SetBinding(IsVisibleProperty, new Binding("ToolbarSettings.IsVisible", source: this));
            salva.Clicked += Salva;
            Content = new StackLayout { Children = { immagine, salva } };
        }

        public ImageSource Source
        {
            get => immagine.Source;
            set => immagine.Source = value;
        }

        public PanningMode PanningMode { get; set; }

        public ToolbarSettings ToolbarSettings
        {
            get => (ToolbarSettings)GetValue(ToolbarSettingsProperty);
            set => SetValue(ToolbarSettingsProperty, value);
        }

        // The stream is read at once, on the main thread, so that the handlers run before the next
        // command.
        void Salva(object sender, EventArgs e)
        {
            Stream stream;
            if (Source is StreamImageSource daStream)
                stream = daStream.Stream(CancellationToken.None).Result;
            else if (Source is FileImageSource daFile)
                stream = File.OpenRead(daFile.File);
            else
                return;
            var args = new ImageSavingEventArgs { Stream = stream };
            ImageSaving?.Invoke(this, args);
            if (!args.Cancel)
                ImageSaved?.Invoke(this, new ImageSavedEventArgs());
        }
    }
}

// Stand-in for Syncfusion's SfComboBox (assembly Syncfusion.SfComboBox.XForms), which no registry
// here serves: only the members that ZenbeRo uses, built from standard Xamarin.Forms views. An
// entry holds Text (or CustomView stands in its place), a picker offers the items, each shown by
// its ItemTemplate's labels; choosing an item sets Text to it and raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public enum SuggestionMode { StartsWith, Contains }

    public enum ComboBoxMode { Suggest, SuggestAppend, Append }

    public class SelectionChangedEventArgs : EventArgs
    {
        public object Value { get; set; }
    }

    public class SfComboBox : ContentView
    {
        readonly Entry testo = new Entry();
        readonly Picker scelta = new Picker();
        readonly StackLayout vista;
        List<object> elementi = new List<object>();
        DataTemplate itemTemplate;
        View customView;
        int indice = -1;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public SfComboBox()
        {
            SyncfusionLicenseProvider.ValidateLicense();
            testo.IsReadOnly = true;
            scelta.SelectedIndexChanged += (s, e) => { if (scelta.SelectedIndex >= 0) SelectedIndex = scelta.SelectedIndex; };
            vista = new StackLayout { Children = { testo, scelta } };
            Content = vista;
        }

        public string Text
        {
            get => testo.Text;
            set => testo.Text = value;
        }

        public string Watermark
        {
            get => testo.Placeholder;
            set => testo.Placeholder = scelta.Title = value;
        }

        public bool IsEditableMode
        {
            get => !testo.IsReadOnly;
            set => testo.IsReadOnly = !value;
        }

        public IEnumerable ComboBoxSource
        {
            get => elementi;
            set
            {
                elementi = value?.Cast<object>().ToList() ?? new List<object>();
                indice = -1;
                MostraElementi();
            }
        }

        public IEnumerable DataSource
        {
            get => ComboBoxSource;
            set => ComboBoxSource = value;
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set { itemTemplate = value; MostraElementi(); }
        }

        public View CustomView
        {
            get => customView;
            set
            {
                if (customView != null) vista.Children.Remove(customView);
                customView = value;
                testo.IsVisible = value == null;
                if (value != null) vista.Children.Insert(0, value);
            }
        }

        public int SelectedIndex
        {
            get => indice;
            set
            {
                if (value < 0 || value >= elementi.Count || value == indice) return;
                indice = value;
                scelta.SelectedIndex = value;
                Text = Descrizione(elementi[value]);
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = elementi[value] });
            }
        }

        public object SelectedItem
        {
            get => indice >= 0 ? elementi[indice] : null;
            set => SelectedIndex = elementi.IndexOf(value);
        }

        /// <summary>
        /// These settings are only stored. Unlike Syncfusion's SfComboBox, this one never filters
        /// or suggests items from typed text and never applies the drop-down sizes.
        /// </summary>
        public string NoResultsFoundText { get; set; }
        public bool AllowFiltering { get; set; }
        public SuggestionMode SuggestionMode { get; set; }
        public ComboBoxMode ComboBoxMode { get; set; }
        public double DropDownItemHeight { get; set; }
        public double MaximumDropDownHeight { get; set; }

        void MostraElementi()
        {
            scelta.ItemsSource = elementi.Select(Descrizione).ToList();
        }

        // An item is shown by the texts of its ItemTemplate's labels, else by its own text.
        string Descrizione(object item)
        {
            if (!(itemTemplate?.CreateContent() is View vista))
                return item?.ToString();
            vista.BindingContext = item;
            return string.Join(" ", vista.Descendants().OfType<Label>().Select(l => l.Text));
        }
    }
}

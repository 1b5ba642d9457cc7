// Stand-in for the phone platform: the console shows the page on screen as text after each
// command, numbering what can be used, and reads commands, dialog answers and file paths from
// standard input, one a line. See the README for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenbeRo.Host
{
    public static class Programma
    {
        public static void Main()
        {
            Piattaforma.Prepara();
            new Schermo().Esegui();
        }
    }

    class Schermo
    {
        readonly CodaPrincipale coda = new CodaPrincipale();
        readonly List<(object elemento, string etichetta)> usabili = new List<(object, string)>();
        List<Page> mostrate = new List<Page>();
        bool finito;

        public void Esegui()
        {
            var contesto = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(coda);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => Avviso(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => Scelta(a));
            try
            {
                new App();
                Aggiorna();
                string riga;
                while (!finito && (riga = Console.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(riga)) continue;
                    Console.WriteLine("> " + riga.Trim());
                    try { Comando(riga.Trim()); }
                    catch (Exception ex) { Console.WriteLine("Errore dell'app: " + ex.Message); }
                    Aggiorna();
                }
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                SynchronizationContext.SetSynchronizationContext(contesto);
            }
        }

        #region Dialoghi

        void Avviso(AlertArguments a)
        {
            Console.WriteLine("*** " + Unisci(": ", a.Title, a.Message));
            // An alert with no Accept button is answered false at once and reads no input line,
            // while a phone waits for its Cancel button to be tapped.
            if (a.Accept == null)
            {
                Console.WriteLine("    [" + a.Cancel + "]");
                a.SetResult(false);
                return;
            }
            Console.WriteLine("    [" + a.Accept + "] [" + a.Cancel + "]");
            a.SetResult(string.Equals(Risposta(), a.Accept, StringComparison.OrdinalIgnoreCase));
        }

        void Scelta(ActionSheetArguments a)
        {
            var pulsanti = new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Append(a.Cancel).Where(b => b != null).ToList();
            Console.WriteLine("*** " + a.Title);
            Console.WriteLine("    " + string.Join(" ", pulsanti.Select(b => "[" + b + "]")));
            string risposta = Risposta();
            // A line that matches no button, compared without case, is answered as Cancel.
            a.SetResult(pulsanti.FirstOrDefault(b => string.Equals(b, risposta, StringComparison.OrdinalIgnoreCase)) ?? a.Cancel);
        }

        static string Risposta()
        {
            string risposta = Console.ReadLine()?.Trim() ?? "";
            Console.WriteLine("> " + risposta);
            return risposta;
        }

        #endregion

        #region Pagine

        // The pages on screen, from MainPage down: a master-detail page shows its Detail, and its
        // Master too while the menu is open; navigation and carousel pages show their CurrentPage.
        static List<Page> Catena(Page page)
        {
            var catena = new List<Page>();
            while (page != null)
            {
                catena.Add(page);
                if (page is MasterDetailPage md)
                {
                    if (md.IsPresented) catena.AddRange(Catena(md.Master));
                    page = md.Detail;
                }
                else if (page is NavigationPage nav) page = nav.CurrentPage;
                else if (page is CarouselPage car) page = car.CurrentPage;
                else page = null;
            }
            return catena;
        }

        // What the screen shows: the menu while it is open, else the page on screen.
        static Page PaginaVisibile()
        {
            var catena = Catena(Application.Current.MainPage);
            var md = catena.OfType<MasterDetailPage>().LastOrDefault(m => m.IsPresented);
            return md != null ? md.Master : catena.Last();
        }

        // As a platform does: pages that leave the screen get Disappearing, pages that come on it are
        // enabled (their pending alerts are shown) and get Appearing; what they start runs too.
        void Aggiorna()
        {
            // A platform reacts to each page change as it happens. Here the queued work is drained
            // and pages are swapped repeatedly until the chain of pages stops changing, for at
            // most 20 rounds. After that the screen is printed as it stands.
            for (int giro = 0; giro < 20; giro++)
            {
                coda.Svuota();
                var catena = Catena(Application.Current.MainPage);
                if (catena.SequenceEqual(mostrate)) break;
                foreach (var page in Enumerable.Reverse(mostrate).Except(catena).ToList())
                    page.SendDisappearing();
                var nuove = catena.Except(mostrate).ToList();
                mostrate = catena;
                foreach (var page in nuove)
                {
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                }
            }
            if (!finito) Stampa();
        }

        #endregion

        #region Schermo

        void Stampa()
        {
            usabili.Clear();
            var page = PaginaVisibile();
            // A page with no title of its own shows the title of the page that holds it.
            string titolo = page.Title;
            if (string.IsNullOrEmpty(titolo) && page.Parent is Page contenitore) titolo = contenitore.Title;
            Console.WriteLine();
            Console.WriteLine("==== " + titolo);
            foreach (var voce in page.ToolbarItems)
                Usabile(voce, voce.Text, "");
            if (page is ContentPage cp && cp.Content != null)
                Visita(cp.Content, "");
            Console.WriteLine("----");
        }

        void Usabile(object elemento, string etichetta, string rientro, string descrizione = null)
        {
            usabili.Add((elemento, etichetta));
            bool attivo = !(elemento is VisualElement ve) || ve.IsEnabled;
            Console.WriteLine(rientro + "[" + usabili.Count + "] " + (descrizione ?? "<" + etichetta + ">") + (attivo ? "" : " (disabilitato)"));
        }

        void Visita(Element e, string rientro, bool soloControlli = false)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            switch (e)
            {
                case Label l:
                    if (!soloControlli)
                        foreach (string testo in Testi(l)) Console.WriteLine(rientro + testo);
                    return;
                case Button b: Usabile(b, b.Text, rientro); return;
                case ImageButton ib: Usabile(ib, NomeImmagine(ib.Source), rientro, "<immagine " + NomeImmagine(ib.Source) + ">"); return;
                case Entry en: Usabile(en, en.Placeholder, rientro, (en.Placeholder ?? "campo") + ": " + (en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text) + (en.IsReadOnly ? " (sola lettura)" : "")); return;
                case Editor ed: Usabile(ed, ed.Placeholder, rientro, (ed.Placeholder ?? "testo") + ": " + ed.Text); return;
                case SearchBar sb: Usabile(sb, sb.Placeholder, rientro, "cerca " + (sb.Placeholder ?? "") + ": " + sb.Text); return;
                case Switch sw: Usabile(sw, null, rientro, "interruttore: " + (sw.IsToggled ? "sì" : "no")); return;
                case CheckBox cb: Usabile(cb, null, rientro, "casella: " + (cb.IsChecked ? "[x]" : "[ ]")); return;
                case DatePicker dp: Usabile(dp, null, rientro, "data: " + dp.Date.ToString("dd/MM/yyyy")); return;
                case Picker pk:
                    var voci = pk.Items.Select((v, i) => "(" + i + ") " + v);
                    Usabile(pk, pk.Title, rientro, (pk.Title ?? "scelta") + ": " + (pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : "-") + "  { " + string.Join("  ", voci) + " }");
                    return;
                case Image im:
                    if (!soloControlli) Console.WriteLine(rientro + "immagine: " + NomeImmagine(im.Source));
                    return;
                case ListView lv: VisitaLista(lv, rientro); return;
            }
            foreach (var figlio in ((IElementController)e).LogicalChildren.ToList())
                Visita(figlio, rientro, soloControlli);
        }

        void VisitaLista(ListView lv, string rientro)
        {
            if (lv.Header is View testata) Visita(testata, rientro);
            var righe = lv.TemplatedItems;
            for (int i = 0; i < righe.Count; i++)
            {
                var cella = righe[i];
                string testo = cella switch
                {
                    TextCell tc => Unisci(" | ", tc.Text, tc.Detail),
                    ViewCell vc => string.Join(" | ", Testi(vc.View)),
                    _ => cella.BindingContext?.ToString()
                };
                bool scelta = lv.SelectedItem != null && lv.SelectedItem == cella.BindingContext;
                Usabile((lv, i, cella), testo, rientro, (scelta ? "riga scelta: " : "riga: ") + testo);
                if (cella is ViewCell conVista) Visita(conVista.View, rientro + "    ", true);
                foreach (var azione in cella.ContextActions)
                    Usabile(azione, azione.Text, rientro + "    ");
            }
        }

        static IEnumerable<string> Testi(Element e)
        {
            if (e is VisualElement ve && !ve.IsVisible) yield break;
            if (e is Label l)
            {
                string testo = Testo(l);
                if (!string.IsNullOrEmpty(testo)) yield return testo;
                yield break;
            }
            foreach (var figlio in ((IElementController)e).LogicalChildren)
                foreach (var testo in Testi(figlio))
                    yield return testo;
        }

        static string Testo(Label l) =>
            l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;

        static string NomeImmagine(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource f: return f.File;
                // A stream image is not drawn. It is read once, blocking, and shown as its length
                // in bytes, or as "non leggibile" when reading throws.
                case StreamImageSource s:
                    try
                    {
                        using (var stream = s.Stream(CancellationToken.None).Result)
                        {
                            var copia = new MemoryStream();
                            stream.CopyTo(copia);
                            return copia.Length + " byte";
                        }
                    }
                    catch (Exception) { return "non leggibile"; }
                case null: return "nessuna";
                default: return source.ToString();
            }
        }

        static string Unisci(string separatore, params string[] parti) =>
            string.Join(separatore, parti.Where(p => !string.IsNullOrEmpty(p)));

        #endregion

        #region Comandi

        void Comando(string riga)
        {
            string[] parti = riga.Split(' ', 2);
            string argomenti = parti.Length > 1 ? parti[1] : "";
            var catena = Catena(Application.Current.MainPage);
            var md = catena.OfType<MasterDetailPage>().LastOrDefault();
            switch (parti[0])
            {
                case "esci": finito = true; return;
                case "menu":
                    if (md != null) md.IsPresented = true;
                    else Console.WriteLine("Questa pagina non ha menu");
                    return;
                case "indietro":
                    if (md != null && md.IsPresented) { md.IsPresented = false; return; }
                    var nav = catena.OfType<NavigationPage>().LastOrDefault(n => n.StackDepth > 1);
                    if (nav != null) nav.PopAsync();
                    else Console.WriteLine("Nessuna pagina precedente");
                    return;
                case "avanti":
                    var car = catena.OfType<CarouselPage>().LastOrDefault();
                    int indice = car == null ? -1 : car.Children.IndexOf(car.CurrentPage);
                    if (car != null && indice < car.Children.Count - 1) car.CurrentPage = car.Children[indice + 1];
                    else Console.WriteLine("Nessuna pagina successiva");
                    return;
                case "tocca": Tocca(Elemento(argomenti)); return;
            }
            string[] resto = argomenti.Split(' ', 2);
            object elemento = Elemento(resto[0]);
            string valore = resto.Length > 1 ? resto[1] : "";
            switch (parti[0])
            {
                case "scrivi":
                    if (elemento is InputView iv) iv.Text = valore;
                    else if (elemento is SearchBar sb) sb.Text = valore;
                    else Console.WriteLine("Non si può scrivere qui");
                    return;
                case "cerca":
                    if (elemento is SearchBar cerca) { cerca.Text = valore; cerca.OnSearchButtonPressed(); }
                    else Console.WriteLine("Non è una barra di ricerca");
                    return;
                case "scegli":
                    if (elemento is Picker pk && pk.IsEnabled) pk.SelectedIndex = int.Parse(valore);
                    else Console.WriteLine("Non si può scegliere qui");
                    return;
                case "data":
                    if (elemento is DatePicker dp && dp.IsEnabled) dp.Date = DateTime.ParseExact(valore, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    else Console.WriteLine("Non è una data");
                    return;
                default:
                    Console.WriteLine("Comandi: tocca N, scrivi N testo, cerca N testo, scegli N i, data N gg/mm/aaaa, menu, indietro, avanti, esci");
                    return;
            }
        }

        // An element by its number [N] on the last screen, or by the text it shows.
        object Elemento(string chiave)
        {
            if (int.TryParse(chiave, out int n) && n >= 1 && n <= usabili.Count) return usabili[n - 1].elemento;
            return usabili.FirstOrDefault(u => string.Equals(u.etichetta, chiave, StringComparison.OrdinalIgnoreCase)).elemento;
        }

        void Tocca(object elemento)
        {
            if (elemento is VisualElement ve && !ve.IsEnabled)
            {
                Console.WriteLine("Elemento disabilitato");
                return;
            }
            switch (elemento)
            {
                case Button b: b.SendClicked(); break;
                case ImageButton ib: ib.SendClicked(); break;
                case MenuItem mi: ((IMenuItemController)mi).Activate(); break;
                case Switch sw: sw.IsToggled = !sw.IsToggled; break;
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; break;
                case ValueTuple<ListView, int, Cell> riga: riga.Item1.NotifyRowTapped(riga.Item2, riga.Item3); break;
                default: Console.WriteLine("Niente da toccare qui"); break;
            }
        }

        #endregion
    }
}

// Stand-in for the Acr.UserDialogs package, which no registry here serves: only the members that
// ZenbeRo calls. Every dialog is handed on to Xamarin.Forms' own DisplayAlert / DisplayActionSheet
// on the page on screen, so the platform (here the console host) shows it.
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            return PaginaVisibile().DisplayAlert(title ?? "", message, okText ?? "OK");
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return PaginaVisibile().DisplayAlert(title ?? "", message, okText ?? "OK", cancelText ?? "Annulla");
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            return PaginaVisibile().DisplayActionSheet(title, cancel, destructive, buttons);
        }

        // The page on screen: the detail of a master-detail page, the top of a navigation stack,
        // the current page of a carousel.
        static Page PaginaVisibile()
        {
            Page page = Application.Current.MainPage;
            while (true)
            {
                if (page is MasterDetailPage md) page = md.IsPresented ? md.Master : md.Detail;
                else if (page is NavigationPage nav) page = nav.CurrentPage;
                else if (page is CarouselPage car && car.CurrentPage != null) page = car.CurrentPage;
                else return page;
            }
        }
    }
}

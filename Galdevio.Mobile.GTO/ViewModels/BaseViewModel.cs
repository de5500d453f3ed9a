/*
 * Common base for page view models: it holds the page's navigation, a busy flag, a title, the list
 * selection mode and the group collapse mode copied from App when the object is created, plus a
 * help command that opens a web page.
 */
using System;
using System.Resources;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Pages.Web;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class BaseViewModel : BaseModel
    {
        private bool isBusy;

        /// <summary>
        /// Must be assigned by the page before HelpTapped runs.
        /// </summary>
        public INavigation Navigation { get; set; }

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        // ReSharper disable once InconsistentNaming
        public UserControls.GroupCollapseMode ListGroupCollapseMode = App.CurrentListGroupCollapseMode;

        private string title = string.Empty;

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        private ListViewSelectionMode mode = ListViewSelectionMode.Single;

        public ListViewSelectionMode ListSelectionMode
        {
            get => mode;
            set => SetProperty(ref mode, value);
        }

        public bool ListSelectionBlocked => ListSelectionMode == ListViewSelectionMode.None;

        /// <summary>
        /// Passes through None before returning to Single, so bound lists receive both changes.
        /// </summary>
        public void ResetListSelectionMode()  // Workaround for visual bug
        {
            ListSelectionMode = ListViewSelectionMode.None;
            ListSelectionMode = ListViewSelectionMode.Single;
        }

        /// <summary>
        /// IsBusy stays true while the web page is being pushed; the command is created once and
        /// then reused.
        /// </summary>
        public ICommand HelpTapped =>
            _helpTapped ?? (_helpTapped = new Command<WebUrl>(async (WebUrl weburl) =>
            {
                IsBusy = true;
                await Navigation.PushAsync(new Web(weburl, CommonServiceLocator.ServiceLocator.Current.GetInstance<Interfaces.IGTO>()));
                IsBusy = false;
            }));

        private ICommand _helpTapped;
    }
}

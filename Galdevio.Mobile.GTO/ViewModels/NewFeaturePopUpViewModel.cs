/*
 * Backs a pop-up whose Exit command closes all open pop-ups and, when DoNotShowAgain is ticked,
 * first writes a marker file named feature.txt into the documents folder. If writing the file
 * fails, the error goes out as an "OnError" message and the pop-ups still close.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.ViewModels
{
    public class NewFeaturePopUpViewModel : BaseViewModel
    {
        private bool _doNotShowAgain;
        public bool DoNotShowAgain
        {
            get { return _doNotShowAgain; }
            set { SetProperty(ref _doNotShowAgain, value); }
        }

        #region Constructor

        public NewFeaturePopUpViewModel()
        {
        }

        #endregion Constructor

        #region UICommands

        private ICommand _exit;

        /// <summary>
        /// The command is built on first access and then reused, so bindings all share one
        /// instance.
        /// </summary>
        public ICommand Exit => _exit ??= new Command(async () =>
        {
            if (DoNotShowAgain)
            {
                 await SavePointerForIgnoreFeaturePopUp();
            }
            await Navigation.PopAllPopupAsync();
        });
        #endregion UICommands

        #region Methods

        /// <summary>
        /// WriteAllTextAsync creates the file or overwrites an existing one. Any exception is
        /// caught and sent out, so Exit's awaits never throw from here.
        /// </summary>
        private async Task SavePointerForIgnoreFeaturePopUp()
        {
            try
            {
                await File.WriteAllTextAsync(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "feature.txt"), "ok");
            }
            catch (Exception p)
            {
                MessagingCenter.Send<object, Exception>(this, "OnError", p);
            }
        }

        #endregion Methods
    }
}

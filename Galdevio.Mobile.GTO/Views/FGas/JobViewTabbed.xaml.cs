/*
 * Builds a job as four child pages that share one job guid, one location guid and the same
 * services. It keeps the title bar's single icon and command matched to the selected tab.
 * ShowTabAction runs once in the constructor and again on every CurrentPageChanged, choosing the
 * action from the current page's view model type. CleanupPage forwards to each child that
 * implements IPageLifetime.
 */
using System;
using System.Windows.Input;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ICore;
using Galdevio.Mobile.GTO.Models.Core;
using Galdevio.Mobile.GTO.UserControls;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdevio.Mobile.GTO.Views.FGas
{
    /// <summary>
    /// A job, in tabs: details (complete and sign), equipment and gas usage, stock movement, summary. The title bar carries
    /// the current tab's action: save the details, add equipment (or stock), e-mail the summary.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobViewTabbed : TabbedPage, IPageLifetime
    {
        /// <summary>
        /// Glyph strings placed in titleBar.FirstIcon; an empty string is used when the tab has no
        /// action.
        /// </summary>
        private const string SaveIcon = "\uf0c7";
        private const string AddIcon = "\uf067";
        private const string EmailIcon = "\uf0e0";

        public JobViewTabbed(string title, Guid jobGuid, Guid locationGuid, IGTO gTO, IExternalCommsAccess externalCommsAccess, IEquipmentCore equipmentCore)
        {
            InitializeComponent();
            Title = title;

            // The order of the Add calls sets the tab order. Each child builds its own view model
            // from the same arguments.
            Children.Add(new JobDetailView(jobGuid, locationGuid, gTO, externalCommsAccess, equipmentCore));
            Children.Add(new JobEquipmentView(jobGuid, locationGuid, gTO, externalCommsAccess, equipmentCore));
            Children.Add(new SellTransferListView(jobGuid, locationGuid, gTO, externalCommsAccess, equipmentCore));
            Children.Add(new JobSummaryView(jobGuid, locationGuid, gTO, externalCommsAccess, equipmentCore));

            // The handler is attached only after the children are added, so the explicit call
            // below covers the tab selected while they were being added.
            CurrentPageChanged += (sender, e) => ShowTabAction();
            ShowTabAction();
        }

        private void ShowTabAction()
        {
            // Drops any binding the object case set earlier, so the command never stays tied to a
            // previous tab's view model.
            titleBar.RemoveBinding(TitleContainer.FirstIconTapCommandProperty);
            // The three typed cases must come before case object, which matches any non-null
            // context. default is reached only when there is no current page or its binding
            // context is null.
            switch (CurrentPage?.BindingContext)
            {
                case JobDetailViewModel detail:
                    ShowAction(SaveIcon, detail.SaveJob);
                    break;
                case JobEquipmentViewModel equipment:
                    ShowAction(AddIcon, equipment.AddItem);
                    break;
                case JobSummaryViewModel summary:
                    ShowAction(EmailIcon, summary.SendEmail);
                    break;
                case object other:
                    // Another tab (stock movement) adds through its own AddItem, if it has one.
                    titleBar.SetBinding(TitleContainer.FirstIconTapCommandProperty, new Binding("AddItem", source: other));
                    titleBar.FirstIcon = titleBar.FirstIconTapCommand == null ? string.Empty : AddIcon;
                    break;
                default:
                    ShowAction(string.Empty, null);
                    break;
            }
        }

        /// <summary>
        /// Used by the typed cases and by default, which passes an empty icon and a null command.
        /// </summary>
        private void ShowAction(string icon, ICommand command)
        {
            titleBar.FirstIcon = icon;
            titleBar.FirstIconTapCommand = command;
        }

        public void CleanupPage()
        {
            // Children that do not implement IPageLifetime are skipped.
            foreach (var child in Children)
            {
                (child as IPageLifetime)?.CleanupPage();
            }
        }
    }
}

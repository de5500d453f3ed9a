/*
 * Wires the app's services into an Autofac container and publishes it through the common service
 * locator, so code elsewhere can resolve interfaces without holding the container. Registrations
 * marked SingleInstance share one object per container, while the rest use Autofac's default of a
 * new instance on every resolve. Initialize must run before anything calls ServiceLocator.Current,
 * and every registration has to be made on the builder before it is built at the end.
 */
using Galdevio.Mobile.GTO.Data;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Interfaces.ViewModels;
using Galdevio.Mobile.GTO.ViewModels;
using Galdevio.Mobile.GTO.Views.PopUps;
using Galdevio.Mobile.GTO.SyncEngine;
using Autofac;
using Autofac.Builder;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Models.Core;
using TInterface = Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO
{
    public sealed class Startup
    {
        /// <summary>
        /// The caller passes in the builder, so anything it registered beforehand is built into the
        /// same container.
        /// </summary>
        public static void Initialize(ContainerBuilder builder)
        {
            #region Required by PCL

            builder.RegisterType<Xamarin.Essentials.Implementation.FileSystemImplementation>()
                   .As<Xamarin.Essentials.Interfaces.IFileSystem>()
                   .SingleInstance();
            
            #endregion

            #region Required by PCL (Root)
            
            // A single shared Repo is what GTO's constructor receives as its IRepo and later calls
            // InitAsync on.
            builder.RegisterType<Repo>()
                .As<TInterface.IRepo>()
                .SingleInstance();
                
            builder.RegisterType<SyncStatus>()
                .As<TInterface.ISyncStatus>()
                .SingleInstance();

            builder.RegisterType<LogonDataDatabase>()
                .As<TInterface.ILogonDataDatabase>()
                .SingleInstance();

            builder.RegisterType<Platform>()
                .As<IPlatform>()
                .SingleInstance();

            #region Dependency Services

            builder.RegisterType<DisplayAlertMessage>()
                .As<TInterface.IDisplayAlertMessage>()
                .SingleInstance();

            builder.RegisterType<SyncService>()
                .As<TInterface.ISyncService>()
                .SingleInstance();
            
            // GTO's constructor starts a repeating Device timer every DefaultSyncFrequency (60 *
            // 15 = 900 seconds) that invokes SyncOnFrequency. As a singleton, that timer is
            // started once, on the first resolve, rather than once per consumer.
            builder.RegisterType<GTO>()
                .As<TInterface.IGTO>()
                .SingleInstance();

            // Without SingleInstance, every resolve of IBaseTableModel yields a new object. The
            // same holds for the other model, view-model and core registrations that lack it.
            builder.RegisterType<BaseTableModel>()
                .As<IBaseTableModel>();

            builder.RegisterType<Data.Models.StaticTables.BaseStaticTable>()
                .As<TInterface.IBaseStaticTable>();

            builder.RegisterType<Theming>()
                .As<ITheming>()
                .SingleInstance();

            builder.RegisterType<SelectTheme>()
                .As<IPopup>()
                .SingleInstance();

            builder.RegisterType<LogonData>()
                .As<ILogonData>()
                .SingleInstance();

            builder.RegisterType<ExternalCommsAccess>()
                .As<IExternalCommsAccess>()
                .SingleInstance();

            builder.RegisterType<LogonCore>()
                .As<ILogonCore>()
                .SingleInstance();

            builder.RegisterType<PingResponse>()
                .As<IPingResponse>();

            builder.RegisterType<Cryptography>()
                .As<ICryptography>()
                .SingleInstance();

            builder.RegisterType<Data.BackgroundSync>()
                .As<IBackgroundSync>()
                .SingleInstance();
            #endregion

            #region Models

            builder.RegisterType<Data.Models.OtherTables.LinkedDistributor>()
                .As<ILinkedDistributor>();

            #region ViewModels

            // View models are created per resolve, so each resolve starts with fresh state.
            builder.RegisterType<LogonViewModel>()
                .As<TInterface.ViewModels.ILogonViewModel>();

            builder.RegisterType<SettingsViewModel>()
                .As<ISettingsViewModel>();

            builder.RegisterType<SettingsCore>()
                .As<ISettingsCore>();

            #endregion
            
            builder.RegisterType<LocationCore>()
                .As<TInterface.ILocationCore>();

            builder.RegisterType<CustomerCore>()
                .As<TInterface.ICore.ICustomerCore>();

            builder.RegisterType<EndCustomer>()
                .As<TInterface.IEndCustomer>();

            builder.RegisterType<Data.Models.Location>()
                .As<TInterface.ILocation>();

            builder.RegisterType<EquipmentCore>()
                .As<TInterface.ICore.IEquipmentCore>();

            builder.RegisterType<Equipment>()
                .As<TInterface.IEquipment>();

            builder.RegisterType<Data.Models.StaticTables.EquipmentType>()
                .As<TInterface.IEquipmentType>();

            builder.RegisterType<Data.Models.StaticTables.Product>()
                .As<TInterface.IProduct>();

            #endregion
            #endregion
            // Build comes after every registration, so anything registered on the builder later
            // would not reach this container.
            var container = builder.Build(ContainerBuildOptions.None);
            var serviceLocator = new AutofacServiceLocator(container);

            // The provider lambda returns the same locator every time, so ServiceLocator.Current
            // always resolves from this container. Calling Initialize again would build a separate
            // container with its own singletons and replace this one.
            ServiceLocator.SetLocatorProvider(() => serviceLocator);
        }
    }
}

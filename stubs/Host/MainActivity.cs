// Stands in for the app's Android head (the MainActivity project): Forms.Init, the device's own services,
// LoadApplication(new App(...)) and the start. It prints the page the app shows.
using System;
using Autofac;
using Galdevio.Mobile.GTO.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(Galdevio.Mobile.GTO.Droid.Scanner))]
[assembly: Dependency(typeof(Galdevio.Mobile.GTO.Droid.ImageResizer))]
[assembly: Dependency(typeof(Galdevio.Mobile.GTO.Droid.RequestPermission))]

namespace Galdevio.Mobile.GTO.Droid
{
    public class MainActivity : FormsAppCompatActivity
    {
        public StatusBarStyleManager StatusBar { get; } = new StatusBarStyleManager();

        public void OnCreate()
        {
            Forms.Init(this);
            LoadApplication(new App(builder => builder.RegisterInstance(StatusBar).As<IStatusBarStyleManager>()));
        }

        public static void Main(string[] args)
        {
            var activity = new MainActivity();
            Device.InvokeOnMainThreadAsync(() =>
            {
                activity.OnCreate();
                var main = activity.Application.MainPage;
                var shown = main is NavigationPage navigation ? navigation.CurrentPage : main;
                Console.WriteLine($"Showing: {shown.GetType().Name}{(string.IsNullOrEmpty(shown.Title) ? string.Empty : $" \"{shown.Title}\"")}");
            }).Wait();
        }
    }
}

/*
 * Lets XAML bind an element event to an ICommand without code-behind. On attach it finds the named
 * event by reflection and hooks a delegate to OnEvent. It re-hooks when EventName changes and
 * unhooks on detach. The event args become the command parameter, unless CommandParameter is set.
 * If neither is set, Converter (for example SelectedItemConverter) turns them into the item first.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Behaviors
{
    /// <summary>
    /// Runs Command when the event named EventName fires on the element, passing the event args through Converter.
    /// </summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        /// <summary>
        /// A change to EventName after attach moves the subscription to the new event, through
        /// OnEventNameChanged.
        /// </summary>
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null, BindingMode.OneWay, null, OnEventNameChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        /// <summary>
        /// These hold the attached element, the reflected event and the delegate added to it.
        /// Unsubscribe needs all three to remove exactly that handler.
        /// </summary>
        private VisualElement _element;
        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public IValueConverter Converter { get; set; }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _element = bindable;
            // A behavior does not inherit its element's BindingContext. The context is copied
            // here, and again on every change, so Command and CommandParameter bindings resolve
            // against the element's view model.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            Subscribe(EventName);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            Unsubscribe();
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            _element = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _element?.BindingContext;
        }

        private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            // An EventName set from XAML before attach has no element yet. OnAttachedTo subscribes
            // it later.
            if (behavior._element == null)
                return;
            behavior.Unsubscribe();
            behavior.Subscribe((string)newValue);
        }

        private void Subscribe(string eventName)
        {
            if (string.IsNullOrWhiteSpace(eventName))
                return;
            // A misspelt or missing event name fails loudly with an ArgumentException when
            // attached, rather than silently never firing.
            _eventInfo = _element.GetType().GetRuntimeEvent(eventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: no event '{eventName}' on {_element.GetType().Name}");
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // OnEvent takes (object, object), so it can bind to the event's own handler type, such
            // as EventHandler<ItemTappedEventArgs>.
            _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(_element, _handler);
        }

        /// <summary>
        /// The fields are cleared so a second call, or a detach after a failed subscribe, does
        /// nothing.
        /// </summary>
        private void Unsubscribe()
        {
            if (_eventInfo != null && _handler != null)
                _eventInfo.RemoveEventHandler(_element, _handler);
            _eventInfo = null;
            _handler = null;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            if (Command == null)
                return;

            // A set CommandParameter always wins and Converter is ignored. Without one,
            // ItemTappedEventArgs pass through SelectedItemConverter and arrive as the tapped
            // item.
            object parameter = CommandParameter
                ?? (Converter != null ? Converter.Convert(eventArgs, typeof(object), null, null) : eventArgs);

            if (Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }
}

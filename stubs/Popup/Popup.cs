// Stand-in for Rg.Plugins.Popup: a popup stack over the current page. Nothing is drawn or
// animated; the device stand-in shows the top popup and sends it back presses and background taps.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class MoveAnimation
    {
        public Enums.MoveAnimationOptions PositionIn { get; set; }
        public Enums.MoveAnimationOptions PositionOut { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool HasSystemPadding { get; set; }
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public Animations.MoveAnimation Animation { get; set; }

        /// <summary>
        /// Called by the platform when the user taps outside the popup's content.
        /// </summary>
        public bool SendBackgroundClick()
        {
            return OnBackgroundClicked();
        }

        protected virtual bool OnBackgroundClicked()
        {
            if (CloseWhenBackgroundIsClicked)
            {
                Services.PopupNavigation.RemovePageAsync(this);
            }
            return CloseWhenBackgroundIsClicked;
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Pages;

    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => stack;

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            // A page that is already on the stack is added a second time here, whereas the plug-in
            // throws InvalidOperationException when a pushed page is pushed again.
            stack.Add(page);
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
            {
                return Task.FromException(new IndexOutOfRangeException("No Page in PopupStack"));
            }
            return RemovePageAsync(stack[stack.Count - 1], animate);
        }

        public static Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!stack.Remove(page))
            {
                return Task.FromException(new InvalidOperationException("The page has not been pushed yet or has been removed already"));
            }
            page.SendDisappearing();
            return Task.CompletedTask;
        }
    }
}

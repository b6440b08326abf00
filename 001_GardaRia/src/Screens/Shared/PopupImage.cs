/*
 * Extends Image with three bindable values for a popup menu: the item list, a title and a command
 * for a selected item. The class only declares these properties; no code here shows a menu or
 * executes the command, so the values take effect only where other code reads them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    public class PopupImage : Image
    {
        /// <summary>
        /// Each item pairs an int with a string; nothing here checks the list or its pairs.
        /// </summary>
        public IEnumerable<Tuple<int,string>> MenuItems
        {
            get => (IEnumerable<Tuple<int, string>>)GetValue(MenuItemsProperty);
            set => SetValue(MenuItemsProperty, value);
        }

        public ICommand ItemSelectedCommand
        {
            get => (ICommand)GetValue(ItemSelectedCommandProperty);
            set => SetValue(ItemSelectedCommandProperty, value);
        }
        /// <summary>
        /// OneWay by default: values flow from the binding source into the view and are not pushed
        /// back.
        /// </summary>
        public static readonly BindableProperty MenuItemsProperty = BindableProperty.Create(
            nameof(MenuItems),
            typeof(IEnumerable<Tuple<int,string>>),
            typeof(PopupImage),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ItemSelectedCommandProperty = BindableProperty.Create(
            nameof(ItemSelectedCommand),
            typeof(ICommand),
            typeof(PopupImage),
            defaultBindingMode: BindingMode.OneWay);


        public string MenuTitle
        {
            get => (string)GetValue(MenuTitleProperty);
            set => SetValue(MenuTitleProperty, value);
        }
        public static readonly BindableProperty MenuTitleProperty = BindableProperty.Create(
            nameof(MenuTitle),
            typeof(string),
            typeof(PopupImage),
            defaultBindingMode: BindingMode.OneWay);
    }
}

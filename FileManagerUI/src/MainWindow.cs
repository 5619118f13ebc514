using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ViewModel;

namespace FileManagerUI
{
    /// <summary>
    /// The planning window in its plainest form: for the main view model and each view model it
    /// holds, a group with a button for every command and a field for every value of a plain
    /// type (text, number, flag), bound to it, so that every job can be started from here.
    /// Closing the window only hides it.
    /// </summary>
    public class MainWindow : Window
    {
        public MainWindow()
        {
            var viewModel = new MainViewModel(new AutoPlanning.RhinoService(), new WpfRhinoService());
            DataContext = viewModel;
            Title = "AutoSitePlan " + GlobalSetting.Version;
            Width = 1000;
            Height = 800;

            var panel = new StackPanel();
            panel.Children.Add(Group("MainViewModel", viewModel, string.Empty));
            foreach (var property in typeof(MainViewModel).GetProperties().Where(p => p.PropertyType.IsClass && p.PropertyType != typeof(MainViewModel) && p.PropertyType.Namespace?.StartsWith("ViewModel") == true))
            {
                object child = property.GetValue(viewModel);
                if (child != null)
                    panel.Children.Add(Group(property.Name, child, property.Name + "."));
            }
            Content = new ScrollViewer { Content = panel };
        }

        /// <summary>
        /// A group of the object's commands and plain values, bound through the path from the
        /// main view model.
        /// </summary>
        private static GroupBox Group(string header, object source, string path)
        {
            var commands = new WrapPanel();
            var values = new Grid();
            values.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            values.ColumnDefinitions.Add(new ColumnDefinition());
            foreach (PropertyInfo property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                {
                    var button = new Button { Content = property.Name, Margin = new Thickness(2) };
                    button.SetBinding(Button.CommandProperty, new Binding(path + property.Name));
                    commands.Children.Add(button);
                }
                else if (IsPlain(property.PropertyType) && property.GetIndexParameters().Length == 0)
                {
                    int row = values.RowDefinitions.Count;
                    values.RowDefinitions.Add(new RowDefinition());
                    var label = new TextBlock { Text = property.Name, Margin = new Thickness(2) };
                    Grid.SetRow(label, row);
                    values.Children.Add(label);
                    var binding = new Binding(path + property.Name) { Mode = property.CanWrite && property.SetMethod.IsPublic ? BindingMode.TwoWay : BindingMode.OneWay };
                    FrameworkElement field;
                    if (property.PropertyType == typeof(bool))
                    {
                        field = new CheckBox();
                        field.SetBinding(CheckBox.IsCheckedProperty, binding);
                    }
                    else
                    {
                        field = new TextBox();
                        field.SetBinding(TextBox.TextProperty, binding);
                    }
                    field.Margin = new Thickness(2);
                    Grid.SetRow(field, row);
                    Grid.SetColumn(field, 1);
                    values.Children.Add(field);
                }
            }
            var content = new StackPanel();
            content.Children.Add(commands);
            content.Children.Add(values);
            return new GroupBox { Header = header, Content = content, Margin = new Thickness(4) };
        }

        private static bool IsPlain(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type == typeof(string) || type == typeof(double) || type == typeof(decimal) || type.IsEnum;
        }

        /// <summary>
        /// Closing hides the window: the application keeps running and the command shows it again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}

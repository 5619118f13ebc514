using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ViewModel;

namespace FileManagerUI
{
    /// <summary>
    /// The planning window in its plainest form: for the main view model and each view model it
    /// holds, a group with a button for every command and for each method that only a window
    /// calls, a field for every value of a plain type (text, number, flag) and a control for every
    /// list, bound to it, so that every job can be started from here.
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
        /// The public methods that only a window calls, as "view model.method": each gets a button
        /// in its view model's group.
        /// </summary>
        private static readonly string[] Methods =
        {
            "MainViewModel.CheckUnit", "ProjectViewModel.Reset", "EditViewModel.AddBuildingPrototypeButtonClick",
            "EditViewModel.EditBuildingPrototypeButtonClick", "InputViewModel.CalArea", "OutputViewModel.LoadData",
        };

        /// <summary>
        /// A group of the object's commands, methods, plain values and lists, bound through the
        /// path from the main view model. A command that is null now is set and run inside a
        /// method, so it gets no button.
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
                    if (property.GetValue(source) == null)
                        continue;
                    var button = new Button { Content = property.Name, Margin = new Thickness(2) };
                    button.SetBinding(Button.CommandProperty, new Binding(path + property.Name));
                    commands.Children.Add(button);
                    continue;
                }
                if (property.GetIndexParameters().Length > 0)
                    continue;
                var binding = new Binding(path + property.Name) { Mode = property.CanWrite && property.SetMethod.IsPublic ? BindingMode.TwoWay : BindingMode.OneWay };
                FrameworkElement field;
                if (property.PropertyType == typeof(bool))
                {
                    field = new CheckBox();
                    field.SetBinding(CheckBox.IsCheckedProperty, binding);
                }
                else if (IsPlain(property.PropertyType))
                {
                    field = new TextBox();
                    field.SetBinding(TextBox.TextProperty, binding);
                }
                else if (ElementType(property.PropertyType) is Type element)
                {
                    field = List(element, binding);
                    if (field == null)
                        continue;
                }
                else
                {
                    continue;
                }
                int row = values.RowDefinitions.Count;
                values.RowDefinitions.Add(new RowDefinition());
                var label = new TextBlock { Text = property.Name, Margin = new Thickness(2) };
                Grid.SetRow(label, row);
                values.Children.Add(label);
                field.Margin = new Thickness(2);
                Grid.SetRow(field, row);
                Grid.SetColumn(field, 1);
                values.Children.Add(field);
            }
            foreach (string name in Methods.Where(m => m.StartsWith(source.GetType().Name + ".")))
            {
                MethodInfo method = source.GetType().GetMethod(name.Substring(name.IndexOf('.') + 1), Type.EmptyTypes);
                var button = new Button { Content = method.Name, Margin = new Thickness(2) };
                // Bound through the path, so the button calls the view model that is current then.
                if (path.Length > 0)
                    button.SetBinding(DataContextProperty, new Binding(path.TrimEnd('.')));
                button.Click += (sender, e) =>
                {
                    method.Invoke(((FrameworkElement)sender).DataContext, null);
                    // Rows such as InputViewModel's building types tell no change: show them anew.
                    foreach (DataGrid grid in values.Children.OfType<DataGrid>())
                        if (grid.CommitEdit(DataGridEditingUnit.Row, true))
                            grid.Items.Refresh();
                };
                commands.Children.Add(button);
            }
            var content = new StackPanel();
            content.Children.Add(commands);
            content.Children.Add(values);
            return new GroupBox { Header = header, Content = content, Margin = new Thickness(4) };
        }

        /// <summary>
        /// A list: WPF pictures side by side, numbers and names as comma-separated text, other rows
        /// in a grid with a column for each of their values. Drawing bitmaps are left out: their
        /// WPF copies are shown.
        /// </summary>
        private static FrameworkElement List(Type element, Binding binding)
        {
            if (typeof(ImageSource).IsAssignableFrom(element))
            {
                var image = new FrameworkElementFactory(typeof(Image));
                image.SetValue(HeightProperty, 120.0);
                image.SetBinding(Image.SourceProperty, new Binding());
                var panel = new FrameworkElementFactory(typeof(WrapPanel));
                var pictures = new ItemsControl { ItemTemplate = new DataTemplate { VisualTree = image }, ItemsPanel = new ItemsPanelTemplate(panel) };
                pictures.SetBinding(ItemsControl.ItemsSourceProperty, binding);
                return pictures;
            }
            if (IsPlain(element))
            {
                binding.Converter = new ListText();
                var text = new TextBox();
                text.SetBinding(TextBox.TextProperty, binding);
                return text;
            }
            if (typeof(System.Drawing.Image).IsAssignableFrom(element))
                return null;
            var rows = new DataGrid { AutoGenerateColumns = true, MaxHeight = 300 };
            rows.AutoGeneratingColumn += (sender, e) =>
            {
                if (ElementType(e.PropertyType) is Type cell && IsPlain(cell))
                    e.Column = new DataGridTextColumn { Header = e.Column.Header, IsReadOnly = e.Column.IsReadOnly, Binding = new Binding(e.PropertyName) { Converter = new ListText() } };
            };
            rows.SetBinding(ItemsControl.ItemsSourceProperty, binding);
            return rows;
        }

        /// <summary>
        /// The element type of a list, or null for any other type.
        /// </summary>
        private static Type ElementType(Type type)
        {
            return typeof(IList).IsAssignableFrom(type) && type.IsGenericType ? type.GetGenericArguments()[0] : null;
        }

        private static bool IsPlain(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type == typeof(string) || type == typeof(double) || type == typeof(decimal) || type.IsEnum;
        }

        /// <summary>
        /// A list of numbers or names as comma-separated text, and the text back as a new list of
        /// the bound type.
        /// </summary>
        private class ListText : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value == null ? string.Empty : string.Join(",", ((IEnumerable)value).Cast<object>().Select(item => System.Convert.ToString(item, culture)));
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var list = (IList)Activator.CreateInstance(targetType);
                foreach (string item in ((string)value).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    list.Add(System.Convert.ChangeType(item.Trim(), ElementType(targetType), culture));
                return list;
            }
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

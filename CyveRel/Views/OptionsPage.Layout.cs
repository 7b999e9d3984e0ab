/*
 * Builds the whole options page in code rather than from markup. InitializeComponent creates the
 * input controls, keeps them in the fields, places each group in a two-column grid of caption and
 * control, and wraps each grid in a framed section with a title and a save button. The sections
 * are stacked vertically inside a ScrollView, which becomes the page Content. The static helpers
 * each return a new, separately styled control, so the same layout code is reused for all six
 * sections.
 */
namespace CyveRel.Views
{
    using System;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
 
    using Acr.UserDialogs;
    
    using CyveRel.ViewModels;

    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsPage : ContentPage
    {
        /// <summary>
        /// These fields hold the page's input controls so other members of the page can read and
        /// set their values. They are assigned only in InitializeComponent, so they stay null until
        /// it runs.
        /// </summary>
        private Picker work_function_Picker, time_integrirov_Picker, ActionsOnSwitchOffPitanie_Picker;
        private DatePicker StartHeatdate_Picker, EndHeatdate_Picker;
        private Entry INF_IP_Entry, INF_port_Entry, INF_Login_Entry, INF_Password_Entry;
        private Picker switch_GSM_modul_Picker, GSM_wait_Picker, GSM_timeconnect_Picker;
        private Picker switch_WiFi_modul_Picker, WiFi_powermode_Picker, WiFi_timeconnect_Picker;
        private Entry WiFi_ssid_Entry, WiFi_Password_Entry;
        private Picker switch_Bluetooth_modul_Picker, switch_LoRa_modul_Picker;

        /// <summary>
        /// The GSM and Wi-Fi schedule pickers get the same seven-item list, so equal indices mean
        /// the same schedule. Row 4 of the first grid fills only column 1, which places the
        /// end-date picker under the start date with no caption. The first section's button calls
        /// SaveSecurityOptions_Clicked, and the other five share SaveNOTSecurityOptions_Clicked.
        /// </summary>
        private void InitializeComponent()
        {
            string[] connectionSchedules =
            {
                "В 24:00",
                "В 24:00, 7:00",
                "В 24:00, 7:00, 12:00",
                "В 24:00, 7:00, 16:00",
                "В 24:00, 7:00, 12:00, 16:00",
                "В 24:00, 7:00, 12:00, 16:00, 20:00",
                "Каждый час"
            };

            // Тепловычислитель
            work_function_Picker = CreatePicker("Отключен", "Тепловычислитель", "Поверка");
            time_integrirov_Picker = CreatePicker("5 сек", "10 сек", "30 сек", "1 мин", "2 мин", "5 мин", "10 мин");
            ActionsOnSwitchOffPitanie_Picker = CreatePicker("Отключено", "Авария", "Уведомление");
            StartHeatdate_Picker = CreateDatePicker();
            EndHeatdate_Picker = CreateDatePicker();

            Grid heatCalculatorGrid = CreateBodyGrid(5);
            AddRow(heatCalculatorGrid, 0, "Режим работы", work_function_Picker);
            AddRow(heatCalculatorGrid, 1, "Период измерения", time_integrirov_Picker);
            AddRow(heatCalculatorGrid, 2, "При отключении пит.", ActionsOnSwitchOffPitanie_Picker);
            AddRow(heatCalculatorGrid, 3, "Отопительный сезон", CreateDateGrid("C", StartHeatdate_Picker));
            AddCell(heatCalculatorGrid, 4, 1, CreateDateGrid("По", EndHeatdate_Picker));

            // Подключение к серверу
            INF_IP_Entry = CreateEntry();
            INF_port_Entry = CreateEntry();
            INF_Login_Entry = CreateEntry();
            INF_Password_Entry = CreateEntry();

            Grid serverGrid = CreateBodyGrid(4);
            AddRow(serverGrid, 0, "Адрес сервера", INF_IP_Entry);
            AddRow(serverGrid, 1, "Порт сервера", INF_port_Entry);
            AddRow(serverGrid, 2, "Логин", INF_Login_Entry);
            AddRow(serverGrid, 3, "Пароль", INF_Password_Entry);

            // GSM модем
            switch_GSM_modul_Picker = CreatePicker("Выключен", "Включен");
            GSM_wait_Picker = CreatePicker("Выключен", "Включен");
            GSM_timeconnect_Picker = CreatePicker(connectionSchedules);

            Grid gsmGrid = CreateBodyGrid(3);
            AddRow(gsmGrid, 0, "GSM передатчик", switch_GSM_modul_Picker);
            AddRow(gsmGrid, 1, "Режим ожидания", GSM_wait_Picker);
            AddRow(gsmGrid, 2, "Расписание подкл.", GSM_timeconnect_Picker);

            // Wi-Fi модуль
            switch_WiFi_modul_Picker = CreatePicker("Выключен", "Включен");
            WiFi_powermode_Picker = CreatePicker("От внешнего питания", "От внутреннего и внешнего питания");
            WiFi_timeconnect_Picker = CreatePicker(connectionSchedules);
            WiFi_ssid_Entry = CreateEntry();
            WiFi_Password_Entry = CreateEntry();

            Grid wifiGrid = CreateBodyGrid(5);
            AddRow(wifiGrid, 0, "Wi-Fi передатчик", switch_WiFi_modul_Picker);
            AddRow(wifiGrid, 1, "Режим работы", WiFi_powermode_Picker);
            AddRow(wifiGrid, 2, "Расписание подкл.", WiFi_timeconnect_Picker);
            AddRow(wifiGrid, 3, "Точка доступа", WiFi_ssid_Entry);
            AddRow(wifiGrid, 4, "Пароль", WiFi_Password_Entry);

            // Bluetooth модуль
            switch_Bluetooth_modul_Picker = CreatePicker("Выключен", "Включен");

            Grid bluetoothGrid = CreateBodyGrid(1);
            AddRow(bluetoothGrid, 0, "Bluetooth передатчик", switch_Bluetooth_modul_Picker);

            // LoRa модуль
            switch_LoRa_modul_Picker = CreatePicker("Выключен", "Включен");

            Grid loraGrid = CreateBodyGrid(1);
            AddRow(loraGrid, 0, "LoRa передатчик", switch_LoRa_modul_Picker);

            var rootStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 0, 10, 10),
                Spacing = 0
            };
            rootStack.Children.Add(CreateSection("Тепловычислитель", SaveSecurityOptions_Clicked, heatCalculatorGrid));
            rootStack.Children.Add(CreateSection("Подключение к серверу", SaveNOTSecurityOptions_Clicked, serverGrid));
            rootStack.Children.Add(CreateSection("GSM модем", SaveNOTSecurityOptions_Clicked, gsmGrid));
            rootStack.Children.Add(CreateSection("Wi-Fi модуль", SaveNOTSecurityOptions_Clicked, wifiGrid));
            rootStack.Children.Add(CreateSection("Bluetooth модуль", SaveNOTSecurityOptions_Clicked, bluetoothGrid));
            rootStack.Children.Add(CreateSection("LoRa модуль", SaveNOTSecurityOptions_Clicked, loraGrid));

            Content = new ScrollView { Content = rootStack };
        }

        /// <summary>
        /// The header splits into two equal star columns, with the title on the left and the save
        /// button on the right. Below it come a 2-unit gray separator and then the body. The
        /// Frame's 10-unit top margin is the only gap between sections, because the root stack uses
        /// Spacing 0.
        /// </summary>
        private static Frame CreateSection(string title, EventHandler saveHandler, Grid bodyGrid)
        {
            var headerGrid = new Grid { Padding = new Thickness(0) };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var titleLabel = new Label
            {
                Text = title,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(titleLabel, 0);
            headerGrid.Children.Add(titleLabel);

            var saveButton = new Button
            {
                HeightRequest = 33,
                Text = "Сохранить изм.",
                FontSize = 11
            };
            saveButton.Clicked += saveHandler;
            Grid.SetColumn(saveButton, 1);
            headerGrid.Children.Add(saveButton);

            var separator = new BoxView
            {
                Color = Color.Gray,
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            };

            var sectionStack = new StackLayout();
            sectionStack.Children.Add(headerGrid);
            sectionStack.Children.Add(separator);
            sectionStack.Children.Add(bodyGrid);

            return new Frame
            {
                BorderColor = Color.Gray,
                CornerRadius = 5,
                Padding = new Thickness(8),
                Margin = new Thickness(0, 10, 0, 0),
                Content = sectionStack
            };
        }

        /// <summary>
        /// All rows are Auto height. Column 0 is Auto, so the widest caption sets its width, and
        /// the Star column 1 takes the remaining width for the controls. A rowCount of 0 adds no
        /// rows.
        /// </summary>
        private static Grid CreateBodyGrid(int rowCount)
        {
            var grid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 5
            };
            for (int i = 0; i < rowCount; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            return grid;
        }

        /// <summary>
        /// The -3 top and bottom margins draw each caption label closer to its row neighbours.
        /// </summary>
        private static void AddRow(Grid grid, int row, string caption, View control)
        {
            var captionLabel = new Label
            {
                Margin = new Thickness(0, -3, 0, -3),
                TextColor = Color.Black,
                Text = caption,
                VerticalOptions = LayoutOptions.Center
            };
            AddCell(grid, row, 0, captionLabel);
            AddCell(grid, row, 1, control);
        }

        /// <summary>
        /// Row and column are set before the view is added to the grid.
        /// </summary>
        private static void AddCell(Grid grid, int row, int column, View view)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            grid.Children.Add(view);
        }

        /// <summary>
        /// The date picker passed in is the same instance stored in the field, so the field reads
        /// this on-screen control. A view can have only one parent, so each picker should be passed
        /// here once.
        /// </summary>
        private static Grid CreateDateGrid(string caption, DatePicker datePicker)
        {
            var grid = new Grid { Padding = new Thickness(0) };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var captionLabel = new Label
            {
                TextColor = Color.Black,
                Text = caption,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 15
            };
            Grid.SetColumn(captionLabel, 0);
            grid.Children.Add(captionLabel);

            Grid.SetColumn(datePicker, 1);
            grid.Children.Add(datePicker);
            return grid;
        }

        /// <summary>
        /// Items are added in argument order, so a picker's SelectedIndex equals the argument's
        /// position. For example, "Выключен" is 0 and "Включен" is 1. No selection is set, so
        /// SelectedIndex starts at -1.
        /// </summary>
        private static Picker CreatePicker(params string[] items)
        {
            var picker = new Picker { FontSize = 15 };
            foreach (string item in items)
            {
                picker.Items.Add(item);
            }
            return picker;
        }

        /// <summary>
        /// The "dd/MM" format shows only the day and month. The year is still kept in Date.
        /// </summary>
        private static DatePicker CreateDatePicker()
        {
            return new DatePicker
            {
                Margin = new Thickness(0),
                Format = "dd/MM",
                FontSize = 15
            };
        }

        private static Entry CreateEntry()
        {
            return new Entry { FontSize = 15 };
        }
    }
}

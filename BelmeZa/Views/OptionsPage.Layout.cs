/*
 * Builds the options page in code, storing each editor in a field and grouping them into framed
 * two-column sections whose save buttons call one of two handlers.
 */
using System;
using System.Net.Sockets;
using Acr.UserDialogs;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BelmeZa.Models;
using BelmeZa.ViewModels;

using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;


using BelmeZa.Models.HeadPacketModels;

namespace BelmeZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsPage : ContentPage
    {
        public OptionsPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            work_function_Picker = CreatePicker("Отключен", "Тепловычислитель", "Поверка");
            time_integrirov_Picker = CreatePicker("5 сек", "10 сек", "30 сек", "1 мин", "2 мин", "5 мин", "10 мин");
            ActionsOnSwitchOffPitanie_Picker = CreatePicker("Отключено", "Авария", "Уведомление");
            StartHeatdate_Picker = CreateDatePicker();
            EndHeatdate_Picker = CreateDatePicker();

            INF_IP_Entry = CreateEntry();
            INF_port_Entry = CreateEntry();
            INF_Login_Entry = CreateEntry();
            INF_Password_Entry = CreateEntry();

            switch_GSM_modul_Picker = CreatePicker("Выключен", "Включен");
            GSM_wait_Picker = CreatePicker("Выключен", "Включен");
            GSM_timeconnect_Picker = CreatePicker(
                "В 24:00",
                "В 24:00, 7:00",
                "В 24:00, 7:00, 12:00",
                "В 24:00, 7:00, 16:00",
                "В 24:00, 7:00, 12:00, 16:00",
                "В 24:00, 7:00, 12:00, 16:00, 20:00",
                "Каждый час");

            switch_WiFi_modul_Picker = CreatePicker("Выключен", "Включен");
            WiFi_powermode_Picker = CreatePicker("От внешнего питания", "От внутреннего и внешнего питания");
            WiFi_timeconnect_Picker = CreatePicker(
                "В 24:00",
                "В 24:00, 7:00",
                "В 24:00, 7:00, 12:00",
                "В 24:00, 7:00, 16:00",
                "В 24:00, 7:00, 12:00, 16:00",
                "В 24:00, 7:00, 12:00, 16:00, 20:00",
                "Каждый час");
            WiFi_ssid_Entry = CreateEntry();
            WiFi_Password_Entry = CreateEntry();

            switch_Bluetooth_modul_Picker = CreatePicker("Выключен", "Включен");
            switch_LoRa_modul_Picker = CreatePicker("Выключен", "Включен");

            var mainLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 0, 10, 10),
                Spacing = 0
            };

            // Heat computer
            Grid heatGrid = CreateBodyGrid(5);
            AddRow(heatGrid, 0, "Режим работы", work_function_Picker);
            AddRow(heatGrid, 1, "Период измерения", time_integrirov_Picker);
            AddRow(heatGrid, 2, "При отключении пит.", ActionsOnSwitchOffPitanie_Picker);
            AddRow(heatGrid, 3, "Отопительный сезон", CreateDateGrid("C", StartHeatdate_Picker));
            Place(heatGrid, CreateDateGrid("По", EndHeatdate_Picker), 4, 1);
            mainLayout.Children.Add(CreateSection("Тепловычислитель", SaveSecurityOptions_Clicked, heatGrid));

            // Server connection
            Grid serverGrid = CreateBodyGrid(4);
            AddRow(serverGrid, 0, "Адрес сервера", INF_IP_Entry);
            AddRow(serverGrid, 1, "Порт сервера", INF_port_Entry);
            AddRow(serverGrid, 2, "Логин", INF_Login_Entry);
            AddRow(serverGrid, 3, "Пароль", INF_Password_Entry);
            mainLayout.Children.Add(CreateSection("Подключение к серверу", SaveNOTSecurityOptions_Clicked, serverGrid));

            // GSM modem
            Grid gsmGrid = CreateBodyGrid(3);
            AddRow(gsmGrid, 0, "GSM передатчик", switch_GSM_modul_Picker);
            AddRow(gsmGrid, 1, "Режим ожидания", GSM_wait_Picker);
            AddRow(gsmGrid, 2, "Расписание подкл.", GSM_timeconnect_Picker);
            mainLayout.Children.Add(CreateSection("GSM модем", SaveNOTSecurityOptions_Clicked, gsmGrid));

            // Wi-Fi module
            Grid wifiGrid = CreateBodyGrid(5);
            AddRow(wifiGrid, 0, "Wi-Fi передатчик", switch_WiFi_modul_Picker);
            AddRow(wifiGrid, 1, "Режим работы", WiFi_powermode_Picker);
            AddRow(wifiGrid, 2, "Расписание подкл.", WiFi_timeconnect_Picker);
            AddRow(wifiGrid, 3, "Точка доступа", WiFi_ssid_Entry);
            AddRow(wifiGrid, 4, "Пароль", WiFi_Password_Entry);
            mainLayout.Children.Add(CreateSection("Wi-Fi модуль", SaveNOTSecurityOptions_Clicked, wifiGrid));

            // Bluetooth module
            Grid bluetoothGrid = CreateBodyGrid(1);
            AddRow(bluetoothGrid, 0, "Bluetooth передатчик", switch_Bluetooth_modul_Picker);
            mainLayout.Children.Add(CreateSection("Bluetooth модуль", SaveNOTSecurityOptions_Clicked, bluetoothGrid));

            // LoRa module
            Grid loraGrid = CreateBodyGrid(1);
            AddRow(loraGrid, 0, "LoRa передатчик", switch_LoRa_modul_Picker);
            mainLayout.Children.Add(CreateSection("LoRa модуль", SaveNOTSecurityOptions_Clicked, loraGrid));

            Content = new ScrollView { Content = mainLayout };

            Frame CreateSection(string title, EventHandler saveHandler, Grid body)
            {
                var headerGrid = new Grid { Padding = new Thickness(0) };
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var titleLabel = new Label
                {
                    Text = title,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center
                };
                Place(headerGrid, titleLabel, 0, 0);

                var saveButton = new Button
                {
                    HeightRequest = 33,
                    Text = "Сохранить изм.",
                    FontSize = 11
                };
                saveButton.Clicked += saveHandler;
                Place(headerGrid, saveButton, 0, 1);

                var sectionLayout = new StackLayout();
                sectionLayout.Children.Add(headerGrid);
                sectionLayout.Children.Add(new BoxView
                {
                    Color = Color.Gray,
                    HeightRequest = 2,
                    HorizontalOptions = LayoutOptions.Fill
                });
                sectionLayout.Children.Add(body);

                return new Frame
                {
                    BorderColor = Color.Gray,
                    CornerRadius = 5,
                    Padding = new Thickness(8),
                    Margin = new Thickness(0, 10, 0, 0),
                    Content = sectionLayout
                };
            }

            Grid CreateBodyGrid(int rowCount)
            {
                var grid = new Grid
                {
                    Padding = new Thickness(0),
                    RowSpacing = 5
                };
                for (int i = 0; i < rowCount; i++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                return grid;
            }

            Grid CreateDateGrid(string caption, DatePicker datePicker)
            {
                var grid = new Grid { Padding = new Thickness(0) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var captionLabel = new Label
                {
                    TextColor = Color.Black,
                    Text = caption,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 15
                };
                Place(grid, captionLabel, 0, 0);
                Place(grid, datePicker, 0, 1);
                return grid;
            }

            void AddRow(Grid grid, int row, string caption, View editor)
            {
                var captionLabel = new Label
                {
                    Margin = new Thickness(0, -3, 0, -3),
                    TextColor = Color.Black,
                    Text = caption,
                    VerticalOptions = LayoutOptions.Center
                };
                Place(grid, captionLabel, row, 0);
                Place(grid, editor, row, 1);
            }

            void Place(Grid grid, View view, int row, int column)
            {
                Grid.SetRow(view, row);
                Grid.SetColumn(view, column);
                grid.Children.Add(view);
            }

            Picker CreatePicker(params string[] items)
            {
                var picker = new Picker { FontSize = 15 };
                foreach (string item in items)
                    picker.Items.Add(item);
                return picker;
            }

            DatePicker CreateDatePicker()
            {
                return new DatePicker
                {
                    Margin = new Thickness(0),
                    Format = "dd/MM",
                    FontSize = 15
                };
            }

            Entry CreateEntry()
            {
                return new Entry { FontSize = 15 };
            }
        }
    }
}

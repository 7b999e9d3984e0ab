/*
 * Service page with two destructive device actions: clearing the log and resetting accumulated
 * values. Each button first asks for confirmation, then opens a progress alert bound to a fresh
 * cancellation token without awaiting it, and starts the data-manager operation while the alert is
 * shown. The page stores itself in AppShell.servicePage, so other code can reach the token source
 * and the alert task.
 */
using CyveRel.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using System.Threading.Tasks;
using System.Threading;
using Acr.UserDialogs;

namespace CyveRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServicePage : ContentPage
    {
        /// <summary>
        /// Replaced on each confirmed action; cancelling its token closes the progress alert that
        /// is currently shown.
        /// </summary>
        public CancellationTokenSource tokenSource; //объект для управления отменой
        /// <summary>
        /// Task of the current progress alert; it completes when the user presses OK or the token
        /// is cancelled.
        /// </summary>
        public Task TaskuserDialogs;


        public ServicePage()
        {
            InitializeComponent();
            Title = "Сервисные функции";
            AppShell.servicePage = this;
        }

        private async void ClearArxivDeviceButton_Clicked(object sender, EventArgs e)
        {
            //Контроль нажатия кнопки
            bool result = await AppShell.userDialogs.ConfirmAsync("Вы действительно хотите очистить журнал?", "Очистка журнала", "Да", "Нет");

            if (result)
            {
                //Запуск процесса очистка журнала              
                tokenSource = new CancellationTokenSource();
                // Not awaited, so the clear request below starts at once while the alert stays
                // open.
                TaskuserDialogs = AppShell.userDialogs.AlertAsync("Идет очистка журнала...", "Очистка журнала", "OK", tokenSource.Token);
                AppShell.dataManager.ClearArxivDevice();
            }
        }

        private async void ClearNacoplenPokazButton_Clicked(object sender, EventArgs e)
        {
            //Контроль нажатия кнопки
            bool result = await AppShell.userDialogs.ConfirmAsync("Вы действительно хотите сбросить накопленные значения?", "Сброс накопленных значений", "Да", "Нет");
                        
            // Answering "Нет" leaves the accumulated values untouched and shows no alert.
            if (result)
            {
                //Запуск процесса сброса накопленных значений
                tokenSource = new CancellationTokenSource();
                TaskuserDialogs = AppShell.userDialogs.AlertAsync("Идет сброс накопленных значений ...", "Сброс накопленных значений", "OK", tokenSource.Token);
                AppShell.dataManager.ClearNacoplenPokaz();
            }
        }



    }

}

/*
 * Builds a heat-energy accounting subsystem of one to three channels from formulas the user picks.
 * On construction the page registers itself in AppShell and lists only the channel counts that
 * still fit under Structures.ChenalsMax, and it enables the add button on the algorithms page only
 * if at least one fits. Choosing a count refills the mass and heat pickers with text formulas
 * numbered from the next free channel, and check boxes decide which pickers take part. All steps
 * read their counters from the shared AppShell.LoadTable. On the button click the chosen formulas
 * are packed into a PodSystemaYchetaTY struct, stored in AppShell, the algorithms page is shown,
 * and only then is the struct passed to the data manager.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using CymeZo;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using CyveRel.ViewModels;
using Plugin.BLE.Abstractions.Contracts;

namespace CyveRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewPodsystemPage : ContentPage
    {
        /// <summary>
        /// Used only by PodSystemaFromPage, to write the name and the chosen formula strings into
        /// the struct's Texts byte block.
        /// </summary>
        private Converts CONVERTS = new Converts();   // конвертация типов

        /// <summary>
        /// Indexed by LoadTable.CountUsedQperemen to name the summary heat value of a new
        /// subsystem, so a count of 0 gives "Qa" and 5 gives "Qf"; with six letters, a count of 6
        /// or more would throw IndexOutOfRangeException in the formula handler and in
        /// PodSystemaFromPage.
        /// </summary>
        private char[] Qchar = new char[] { 'a', 'b', 'c', 'd', 'e', 'f' };  // список имен тепловых энергий

        public AddNewPodsystemPage()
        {
            InitializeComponent();

            this.Title = "Добавить подсистему ТЭ";
            // Stored in AppShell so other code can reach this page, for example to call
            // AlgoritmsLoadCountNotUsedChenals again after the counters change.
            AppShell.addNewPodsystemPage = this;
            // Fills the channel-count list once at construction, which through the picker's
            // PropertyChanged also fills the formula pickers.
            AlgoritmsLoadCountNotUsedChenals();       
        }

        /// <summary>
        /// Метод определяет список каналов 1,2 или 3;
        /// </summary>
        public void AlgoritmsLoadCountNotUsedChenals()
        {
            // Read each time, so the options always match the current counters in the shared
            // table.
            Structures.LoadTable LoadTable = AppShell.LoadTable;          

            // Resets the ambient temperature choice to its first option, which PodSystemaFromPage
            // stores as byte 0.
            AlgoritmUseTemperatOkrSredu.SelectedIndex = 0;

            // Cleared first, so the Items.Count term on the next line is always 0 and V is the
            // first free channel number.
            AlgoritmCountChenalsBox.Items.Clear();
            // V, M and T are the numbers of the first, second and third new channels; with 4
            // channels already used, V is 5, M is 6 and T is 7.
            int V = LoadTable.CountUsedNumberChenal + AlgoritmCountChenalsBox.Items.Count + 1;
            int M = V + 1;
            int T = V + 2;
            // An option is added only if that many more channels fit. Each larger count fits only
            // when the smaller ones do, so items are always added in the order 1, 2, 3 and item
            // index k always means k + 1 channels, which the formula handler relies on.
            if (LoadTable.CountUsedNumberChenal + 1 <= Structures.ChenalsMax)
            {
                // With V = 5 this item reads "1 [t5, P5, V5]"; the labels only show channel
                // numbers, nothing parses them back.
                AlgoritmCountChenalsBox.Items.Add("1 [t" + V.ToString() + ", P" + V.ToString() + ", V" + V.ToString() + "]");
            }
            if (LoadTable.CountUsedNumberChenal + 2 <= Structures.ChenalsMax)
            {
                AlgoritmCountChenalsBox.Items.Add("2 [t" + V.ToString() + ", P" + V.ToString() + ", V" + V.ToString() + "] [t" + M.ToString() + ", P" + M.ToString() + ", V" + M.ToString() + "]");
            }
            if (LoadTable.CountUsedNumberChenal + 3 <= Structures.ChenalsMax)
            {
                AlgoritmCountChenalsBox.Items.Add("3 [t" + V.ToString() + ", P" + V.ToString() +        ", V" + V.ToString() +        
                                             "] [t" + M.ToString() + ", P" + M.ToString() + ", V" + M.ToString() +        
                                             "] [t" + T.ToString() + ", P" + T.ToString() + ", V" + T.ToString() + "]");
            }
            // No channel is left, so the list stays empty and the add button on the algorithms
            // page is disabled.
            if (AlgoritmCountChenalsBox.Items.Count == 0)
            {
                AppShell.algoritmsPage.MakeEnableAddSystemButton(false);
            }
            else
            {
                // Selecting the first item changes SelectedIndex, which raises PropertyChanged and
                // makes AlgoritmCountChenalsBox_PropertyChanged fill the pickers for one channel.
                AlgoritmCountChenalsBox.SelectedIndex = 0;
                AppShell.algoritmsPage.MakeEnableAddSystemButton(true);
            }
        }

        //-----------------------
        private void AlgoritmMassaComboBox1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The picker copies its check box state only when the picker itself raises
            // PropertyChanged. Setting IsEnabled to the value it already has raises nothing more,
            // so the handler does not loop.
            AlgoritmMassaComboBox1.IsEnabled = AlgoritmAddsCheckBox1.IsChecked;
        }

        private void AlgoritmMassaComboBox2_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AlgoritmMassaComboBox2.IsEnabled = AlgoritmAddsCheckBox2.IsChecked;
        }

        private void AlgoritmMassaComboBox3_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AlgoritmMassaComboBox3.IsEnabled = AlgoritmAddsCheckBox3.IsChecked;
        }

        private void AlgoritmAddsCheckBox4_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Same rule as for the first three mass pickers, applied to the fourth, which is shown
            // only for three channels.
            AlgoritmMassaComboBox4.IsEnabled = (AlgoritmAddsCheckBox4.IsChecked);
        }
        //--------------------------------------------
        private void AlgoritmQComboBox1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Besides following its check box, this keeps the two-channel sum consistent with its
            // inputs.
            AlgoritmQComboBox1.IsEnabled = AlgoritmQCheckBox1.IsChecked;
            // With two channels, box 3 holds the summary Q built from Q1 and Q2, so it is
            // unchecked as soon as either of them is disabled.
            if (AlgoritmCountChenalsBox.SelectedIndex == 1) //Если 2 канала
            {
                if (!AlgoritmQComboBox1.IsEnabled || !AlgoritmQComboBox2.IsEnabled)
                    AlgoritmQCheckBox3.IsChecked = false;
            }
        }
        private void AlgoritmQComboBox2_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AlgoritmQComboBox2.IsEnabled = AlgoritmQCheckBox2.IsChecked;
            if (AlgoritmCountChenalsBox.SelectedIndex == 1)
            {
                if (!AlgoritmQComboBox1.IsEnabled || !AlgoritmQComboBox2.IsEnabled)
                    AlgoritmQCheckBox3.IsChecked = false;
            }
        }
        private void AlgoritmQComboBox3_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            // The check runs before IsEnabled is copied, so when the check box is cleared here,
            // the picker is disabled in this same call.
            if (AlgoritmCountChenalsBox.SelectedIndex == 1) 
            {
                if (!AlgoritmQComboBox1.IsEnabled || !AlgoritmQComboBox2.IsEnabled)
                    AlgoritmQCheckBox3.IsChecked = false;
            }
           
            AlgoritmQComboBox3.IsEnabled = AlgoritmQCheckBox3.IsChecked;          
        }
        private void AlgoritmQComboBox4_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Box 4 is used only for three channels; it holds the summary Q and has no dependency
            // check.
            AlgoritmQComboBox4.IsEnabled = AlgoritmQCheckBox4.IsChecked;
        }

        //-----------------------------------
        // Выбор из сформированных комплектов опроса итоги: 1канал, 2 или 3 канала
        //
        private void AlgoritmCountChenalsBox_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Structures.LoadTable LoadTable = AppShell.LoadTable;
            // m picks the summary letter from Qchar, n is the number of the next mass-difference
            // variable dGm, and i, s and t number the channels in the formulas. With 2 channels
            // used, i is 3, s is 4 and t is 5, matching V, M and T in the channel list.
            int m = LoadTable.CountUsedQperemen;        // номер индекса тепл. эн. (для массива)
            int n = LoadTable.CountUsedDeltaMassaPeremen + 1;
            int i = LoadTable.CountUsedNumberChenal + 1; // нумерация тепл. энергий  в формулах
            int s = i + 1;                               // нумерация тепл. энергий  в формулах
            int t = i + 2;                               // нумерация тепл. энергий  в формулах

            // SelectedIndex + 1 is the channel count. While the list has no selection the index is
            // -1, the value is 0, no case matches, and the pickers keep their old contents.
            switch (AlgoritmCountChenalsBox.SelectedIndex + 1)
            {
                //----------------------------------------
                case 1:
                    // One channel has only its own heat Q1 and mass M1, so every other row is
                    // hidden.
                    AlgoritmQCheckBox1.IsChecked = true;
                    AlgoritmQComboBox1.Items.Clear();
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = M" + i.ToString() + " * h" + i.ToString());
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = M" + i.ToString() + " * (h" + i.ToString() + " - hx)");
                    AlgoritmQComboBox1.SelectedIndex = 0;
                    // Hidden rows are skipped by PodSystemaFromPage even if their check boxes are
                    // still checked.
                    AlgoritmQCheckBox2.IsVisible = false;
                    AlgoritmQComboBox2.IsVisible = false;
                    AlgoritmQCheckBox3.IsVisible = false;
                    AlgoritmQComboBox3.IsVisible = false;
                    AlgoritmQCheckBox4.IsVisible = false;
                    AlgoritmQComboBox4.IsVisible = false;

                    AlgoritmAddsCheckBox1.IsChecked = true;
                    AlgoritmMassaComboBox1.Items.Clear();
                    AlgoritmMassaComboBox1.Items.Add("M" + i.ToString() + " = p" + i.ToString() + "V" + i.ToString());
                    AlgoritmMassaComboBox1.SelectedIndex = 0;
                    AlgoritmMassaComboBox2.IsVisible = false;
                    AlgoritmAddsCheckBox2.IsVisible = false;
                    AlgoritmMassaComboBox3.IsVisible = false;
                    AlgoritmAddsCheckBox3.IsVisible = false;
                    AlgoritmMassaComboBox4.IsVisible = false;
                    AlgoritmAddsCheckBox4.IsVisible = false;
                    break;
                //----------------------------------------
                case 2:
                    // With two channels, rows 1 and 2 give each channel's heat, row 3 combines
                    // them into the summary Q, and mass row 3 defines the difference dGm.
                    AlgoritmQCheckBox1.IsChecked = true;
                    AlgoritmQComboBox1.Items.Clear();
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = M" + i.ToString() + " * h" + i.ToString());
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = M" + i.ToString() + " * (h" + i.ToString() + " - hx)");
                    // The extra options use the neighbouring channel s, for example "Q3 = M3 * (h3
                    // - h4)" when i is 3.
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = M" + i.ToString() + " * (h" + i.ToString() + " - h" + s.ToString() + ")");
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = (M" + i.ToString() + " - M" + s.ToString() + ") * (h" + i.ToString() + " - hx)"); 
                    AlgoritmQComboBox1.SelectedIndex = 0;
                    AlgoritmQCheckBox2.IsVisible = true;
                    AlgoritmQComboBox2.IsVisible = true;
                    AlgoritmQCheckBox2.IsChecked = true;
                    AlgoritmQComboBox2.Items.Clear();
                    AlgoritmQComboBox2.Items.Add("Q" + s.ToString() + " = M" + s.ToString() + " * h" + s.ToString());
                    AlgoritmQComboBox2.Items.Add("Q" + s.ToString() + " = M" + s.ToString() + " * (h" + s.ToString() + " - hx)");
                    AlgoritmQComboBox2.Items.Add("Q" + s.ToString() + " = M" + s.ToString() + " * (h" + i.ToString() + " - h" + s.ToString() + ")");
                    AlgoritmQComboBox2.Items.Add("Q" + s.ToString() + " = (M" + i.ToString() + " - M" + s.ToString() + ") * (h" + s.ToString() + " - hx)");
                    AlgoritmQComboBox2.SelectedIndex = 0;
                    AlgoritmQCheckBox3.IsVisible = true;
                    AlgoritmQComboBox3.IsVisible = true;
                    AlgoritmQCheckBox3.IsChecked = true;
                    AlgoritmQComboBox3.Items.Clear();
                    // With m = 0, i = 3 and s = 4 this reads "Qa = Q3 + Q4"; PodSystemaFromPage
                    // recognises the summary formula by this "Q" plus letter prefix.
                    AlgoritmQComboBox3.Items.Add("Q" + Qchar[m] + " = Q" + i.ToString() + " + Q" + s.ToString());
                    AlgoritmQComboBox3.Items.Add("Q" + Qchar[m] + " = Q" + i.ToString() + " - Q" + s.ToString());
                    AlgoritmQComboBox3.Items.Add("Q" + Qchar[m] + " = Q" + s.ToString() + " - Q" + i.ToString());
                    AlgoritmQComboBox3.SelectedIndex = 0;
                    AlgoritmQCheckBox4.IsVisible = false;
                    AlgoritmQComboBox4.IsVisible = false;

                    AlgoritmAddsCheckBox1.IsVisible = true;
                    AlgoritmMassaComboBox1.IsVisible = true;
                    AlgoritmAddsCheckBox1.IsChecked = true;
                    AlgoritmMassaComboBox1.Items.Clear();
                    AlgoritmMassaComboBox1.Items.Add("M" + i.ToString() + " = p" + i.ToString() + "V" + i.ToString());
                    AlgoritmMassaComboBox1.Items.Add("M" + i.ToString() + " = M" + s.ToString());
                    AlgoritmMassaComboBox1.SelectedIndex = 0;
                    AlgoritmAddsCheckBox2.IsVisible = true;
                    AlgoritmMassaComboBox2.IsVisible = true;
                    AlgoritmAddsCheckBox2.IsChecked = true;
                    AlgoritmMassaComboBox2.Items.Clear();
                    AlgoritmMassaComboBox2.Items.Add("M" + s.ToString() + " = p" + s.ToString() + "V" + s.ToString());
                    AlgoritmMassaComboBox2.Items.Add("M" + s.ToString() + " = M" + i.ToString());
                    AlgoritmMassaComboBox2.SelectedIndex = 0;
                    AlgoritmAddsCheckBox3.IsVisible = true;
                    AlgoritmMassaComboBox3.IsVisible = true;
                    AlgoritmAddsCheckBox3.IsChecked = true;
                    AlgoritmMassaComboBox3.Items.Clear();
                    // With n = 1, i = 3 and s = 4 this reads "dGm1 = M3 - M4"; a formula starting
                    // with "dGm" makes PodSystemaFromPage set dGmNumber.
                    AlgoritmMassaComboBox3.Items.Add("dGm" + n.ToString() + " = M" + i.ToString() + " - M" + s.ToString());
                    AlgoritmMassaComboBox3.SelectedIndex = 0;
                    AlgoritmAddsCheckBox4.IsVisible = false;
                    AlgoritmMassaComboBox4.IsVisible = false;
                    break;
                //----------------------------------------
                case 3:
                    // With three channels, rows 1 to 3 give each channel's heat and row 4 holds
                    // the summary Q; mass rows 1 to 3 are per channel and mass row 4 holds dGm.
                    AlgoritmQCheckBox1.IsChecked = true;
                    AlgoritmQComboBox1.Items.Clear();
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = M" + i.ToString() + " * h" + i.ToString());
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = M" + i.ToString() + " * (h" + i.ToString() + " - hx)");
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = M" + i.ToString() + " * (h" + i.ToString() + " - h" + s.ToString() + ")");
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = (M" + i.ToString() + " - M" + s.ToString() + ") * (h" + i.ToString() + " - hx)");
                    AlgoritmQComboBox1.Items.Add("Q" + i.ToString() + " = M" + t.ToString() + " * (h" + i.ToString() + " - hx)");
                    AlgoritmQComboBox1.SelectedIndex = 0;
                    AlgoritmQCheckBox2.IsVisible = true;
                    AlgoritmQComboBox2.IsVisible = true;
                    AlgoritmQCheckBox2.IsChecked = true;
                    AlgoritmQComboBox2.Items.Clear();
                    AlgoritmQComboBox2.Items.Add("Q" + s.ToString() + " = M" + s.ToString() + " * h" + s.ToString());
                    AlgoritmQComboBox2.Items.Add("Q" + s.ToString() + " = M" + s.ToString() + " * (h" + s.ToString() + " - hx)");
                    AlgoritmQComboBox2.Items.Add("Q" + s.ToString() + " = M" + s.ToString() + " * (h" + s.ToString() + " - h" + t.ToString() + ")");
                    AlgoritmQComboBox2.Items.Add("Q" + s.ToString() + " = M" + s.ToString() + " * (h" + i.ToString() + " - h" + s.ToString() + ")");
                    AlgoritmQComboBox2.Items.Add("Q" + s.ToString() + " = (M" + i.ToString() + " - M" + s.ToString() + ") * (h" + s.ToString() + " - hx)");
                    AlgoritmQComboBox2.Items.Add("Q" + s.ToString() + " = M" + t.ToString() + " * (h" + s.ToString() + " - hx)");
                    AlgoritmQComboBox2.SelectedIndex = 0;
                    AlgoritmQCheckBox3.IsVisible = true;
                    AlgoritmQComboBox3.IsVisible = true;
                    AlgoritmQCheckBox3.IsChecked = true;
                    AlgoritmQComboBox3.Items.Clear();
                    AlgoritmQComboBox3.Items.Add("Q" + t.ToString() + " = M" + t.ToString() + " * h" + t.ToString());
                    AlgoritmQComboBox3.Items.Add("Q" + t.ToString() + " = M" + t.ToString() + " * (h" + i.ToString() + " - hx)");
                    AlgoritmQComboBox3.Items.Add("Q" + t.ToString() + " = M" + t.ToString() + " * (h" + s.ToString() + " - hx)");
                    AlgoritmQComboBox3.Items.Add("Q" + t.ToString() + " = M" + t.ToString() + " * (h" + t.ToString() + " - hx)");
                    AlgoritmQComboBox3.SelectedIndex = 0;
                    AlgoritmQCheckBox4.IsVisible = true;
                    AlgoritmQComboBox4.IsVisible = true;
                    AlgoritmQCheckBox4.IsChecked = true;
                    AlgoritmQComboBox4.Items.Clear();
                    // Options combine two or all three channel heats; the letter prefix is the
                    // same as in the two-channel case, so the summary is detected the same way.
                    AlgoritmQComboBox4.Items.Add("Q" + Qchar[m] + " = Q" + i.ToString() + " + Q" + s.ToString());
                    AlgoritmQComboBox4.Items.Add("Q" + Qchar[m] + " = Q" + s.ToString() + " + Q" + t.ToString());
                    AlgoritmQComboBox4.Items.Add("Q" + Qchar[m] + " = Q" + i.ToString() + " + Q" + s.ToString() + " + Q" + t.ToString());
                    AlgoritmQComboBox4.Items.Add("Q" + Qchar[m] + " = Q" + i.ToString() + " + Q" + s.ToString() + " - Q" + t.ToString());
                    AlgoritmQComboBox4.Items.Add("Q" + Qchar[m] + " = Q" + i.ToString() + " - Q" + s.ToString() + " - Q" + t.ToString());
                    AlgoritmQComboBox4.SelectedIndex = 0;

                    AlgoritmAddsCheckBox1.IsVisible = true;
                    AlgoritmMassaComboBox1.IsVisible = true;
                    AlgoritmAddsCheckBox1.IsChecked = true;
                    AlgoritmMassaComboBox1.Items.Clear();
                    AlgoritmMassaComboBox1.Items.Add("M" + i.ToString() + " = p" + i.ToString() + "V" + i.ToString());
                    AlgoritmMassaComboBox1.Items.Add("M" + i.ToString() + " = M" + s.ToString());
                    // Only the first channel's mass can be given as the sum of the other two, for
                    // example "M3 = M4 + M5".
                    AlgoritmMassaComboBox1.Items.Add("M" + i.ToString() + " = M" + s.ToString() + " + M" + t.ToString());
                    AlgoritmMassaComboBox1.SelectedIndex = 0;
                    AlgoritmAddsCheckBox2.IsVisible = true;
                    AlgoritmMassaComboBox2.IsVisible = true;
                    AlgoritmAddsCheckBox2.IsChecked = true;
                    AlgoritmMassaComboBox2.Items.Clear();
                    AlgoritmMassaComboBox2.Items.Add("M" + s.ToString() + " = p" + s.ToString() + "V" + s.ToString());
                    AlgoritmMassaComboBox2.Items.Add("M" + s.ToString() + " = M" + i.ToString());
                    AlgoritmMassaComboBox2.SelectedIndex = 0;
                    AlgoritmAddsCheckBox3.IsVisible = true;
                    AlgoritmMassaComboBox3.IsVisible = true;
                    AlgoritmAddsCheckBox3.IsChecked = true;
                    AlgoritmMassaComboBox3.Items.Clear();
                    AlgoritmMassaComboBox3.Items.Add("M" + t.ToString() + " = p" + t.ToString() + "V" + t.ToString());
                    AlgoritmMassaComboBox3.SelectedIndex = 0;
                    AlgoritmAddsCheckBox4.IsVisible = true;
                    AlgoritmMassaComboBox4.IsVisible = true;
                    AlgoritmAddsCheckBox4.IsChecked = true;
                    AlgoritmMassaComboBox4.Items.Clear();
                    // Either the difference of the first two masses or the third channel's mass
                    // alone can serve as dGm.
                    AlgoritmMassaComboBox4.Items.Add("dGm" + n.ToString() + " = M" + i.ToString() + " - M" + s.ToString());
                    AlgoritmMassaComboBox4.Items.Add("dGm" + n.ToString() + " = M" + t.ToString());
                    AlgoritmMassaComboBox4.SelectedIndex = 0;
                    break;
            }
        }

        //-----------------------------------
        // Переходим к списку 
        private async Task GotoAlgoritmsPage()
        {
            // The route starts with "//", so Shell treats it as absolute and shows the algorithms
            // page as the root of its route.
            await Shell.Current.GoToAsync("//AlgoritmsPage");
        }

        //Добавление подсистемы: собираем ее из выбранных формул и отправляем в вычислитель
        private async void Button_Clicked(object sender, EventArgs e)
        {
            Structures.LoadTable LoadTable = AppShell.LoadTable;
            // Builds the struct only from what is on screen now; nothing on the page is changed or
            // reset here.
            Structures.PodSystemaYchetaTY podSystema = PodSystemaFromPage(LoadTable);

            // The reload after the reply reads the settings but not the subsystems, so the new one
            // is kept in the slot it takes; the reply is handled only on the algorithms page, so
            // the page is shown before the request goes out.
            AppShell.PodSystemaYchetaTY[LoadTable.CountPodSystemsYchetaTY] = podSystema;
            await GotoAlgoritmsPage();
            AppShell.dataManager.AlgoritmsAddPodSystemaYchetaTY(podSystema);
        }

        private unsafe Structures.PodSystemaYchetaTY PodSystemaFromPage(Structures.LoadTable LoadTable)
        {
            // Fields not set below keep their default values, so an unused Texts slot stays as the
            // new struct left it.
            Structures.PodSystemaYchetaTY podSystema = new Structures.PodSystemaYchetaTY();
            // SelectedIndex 0, 1 or 2 becomes a count of 1, 2 or 3 channels.
            podSystema.CountChenals.FixedElementField = (byte)(AlgoritmCountChenalsBox.SelectedIndex + 1);
            // Stores the used-channel count itself, which is one less than the number shown in the
            // formulas: with 2 channels used, the formulas say channel 3 and this field holds 2.
            podSystema.FirstUsedNumberChenal.FixedElementField = LoadTable.CountUsedNumberChenal;
            podSystema.UseTemperatOkrSredu = (byte)AlgoritmUseTemperatOkrSredu.SelectedIndex;
            // 0xFF means that no summary Q formula was chosen; the loop replaces it only when such
            // a formula is taken.
            podSystema.QcharIndex = 0xFF;
            // Slot 0 of Texts holds the name; a null entry text is written as an empty string.
            CONVERTS.GetUniFixedBytesFromString(AlgoritmNameTextBox.Text ?? "", podSystema.Texts, 0, Structures.PodSystemTextLen);

            // The two arrays run in parallel: k 0 to 3 are the mass rows and k 4 to 7 the heat
            // rows.
            CheckBox[] checks = { AlgoritmAddsCheckBox1, AlgoritmAddsCheckBox2, AlgoritmAddsCheckBox3, AlgoritmAddsCheckBox4,
                                  AlgoritmQCheckBox1, AlgoritmQCheckBox2, AlgoritmQCheckBox3, AlgoritmQCheckBox4 };
            Picker[] formulas = { AlgoritmMassaComboBox1, AlgoritmMassaComboBox2, AlgoritmMassaComboBox3, AlgoritmMassaComboBox4,
                                  AlgoritmQComboBox1, AlgoritmQComboBox2, AlgoritmQComboBox3, AlgoritmQComboBox4 };
            // Formula k goes to Texts slot k + 1, so mass formulas fill slots 1 to 4 and heat
            // formulas slots 5 to 8; for example Q1 at k = 4 starts at offset 5 *
            // PodSystemTextLen.
            for (int k = 0; k < formulas.Length; k++)
            {
                // A row is taken only if it is shown, checked and has a selected formula; a
                // skipped row leaves its slot untouched, so slot positions never shift.
                if (!checks[k].IsVisible || !checks[k].IsChecked || formulas[k].SelectedIndex < 0) continue;
                string formula = formulas[k].Items[formulas[k].SelectedIndex];
                CONVERTS.GetUniFixedBytesFromString(formula, podSystema.Texts, (k + 1) * Structures.PodSystemTextLen, Structures.PodSystemTextLen);
                // Uses the same next dGm number, CountUsedDeltaMassaPeremen + 1, that the pickers
                // showed.
                if (formula.StartsWith("dGm")) podSystema.dGmNumber = (byte)(LoadTable.CountUsedDeltaMassaPeremen + 1);
                // Per-channel heat formulas start with "Q" and a digit, so only the summary
                // formula, starting with "Q" and the letter, matches; with CountUsedQperemen = 0
                // the prefix is "Qa" and QcharIndex becomes 0.
                if (formula.StartsWith("Q" + Qchar[LoadTable.CountUsedQperemen])) podSystema.QcharIndex = LoadTable.CountUsedQperemen;
            }
            return podSystema;
        }
    }
}

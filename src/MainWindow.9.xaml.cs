using System;
using System.Windows;
using System.Windows.Controls;

namespace SelectMonitor_for_Windows
{
    // TODO(issue "ECU diag"): skeleton, filled by the ECU diagnosis work
    public partial class MainWindow : Window
    {
        private void init_ecu_diag_tab() { }
        private void enable_ecu_diag_items() { }
        private void disable_ecu_diag_items() { }
        private bool readECUMem(int addr, out byte val, bool bDoubleCheck) { val = 0; return false; }
        private bool writeECUMem(int addr, byte val) { return false; }
        private void btn_diag_Click(object sender, RoutedEventArgs e) { }
        private void btn_list_Click(object sender, RoutedEventArgs e) { }
        private void btn_ecuromid_Click(object sender, RoutedEventArgs e) { }
        private void btn_read_error_Click(object sender, RoutedEventArgs e) { }
        private void btn_mem_error_Click(object sender, RoutedEventArgs e) { }
        private void btn_diag_wr_Click(object sender, RoutedEventArgs e) { }
    }

    public class TroubleCodeDialog : Window { }
    public class TroubleCodeDialog2 : Window { }
    public class TroubleCodeDialog3 : Window { }
    public class TroubleCodeDialog4 : Window { }
}

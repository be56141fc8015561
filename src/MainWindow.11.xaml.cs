using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace SelectMonitor_for_Windows
{
    // TODO(issue "ECU map+memory"): skeleton, filled by the ECU map and memory work
    public partial class MainWindow : Window
    {
        private enum EcuMemKind { EIO, ERAM, EATMOSPHERIC, EUNKNOWN, EROM }

        private byte[] ecu_mem = new byte[0x10000];
        private byte[] temp_ecu_mem = new byte[0x10000];
        private string[] mapKindStr = new string[3];

        private string[] ecuRomReadStr = new string[5];
        private int[] ecuMemTop = new int[5];
        private int[] ecuMemSize = new int[5];
        private int[] ecuMemKind = new int[5];
        private byte[] read_ecu_mem = new byte[0x10000];
        private bool[] read_ecu_mem_valid = new bool[0x10000];
        private bool[] read_ecu_mem_failed = new bool[0x10000];
        private int readEcuMemKind = 0;
        private bool isEcuRomReadRun = false;
        private int ecuDispLines = 16;
        private int ecuDumpPos = 0;

        private void init_ecu_map_tab() { }
        private string getRPMStr(byte val) { return ""; }
        private string getLOADStr(byte val) { return ""; }
    }

    public class v
    {
        public Point3D[] vertices;
        public Point3D[] this[int a, int b, int c, int d] { get { return new Point3D[0]; } }
    }
}

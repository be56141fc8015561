using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SelectMonitor_for_Windows
{
    public partial class MainWindow : Window
    {
        private enum EcuMemKind { EIO, ERAM, EATMOSPHERIC, EUNKNOWN, EROM }

        /// <summary>
        /// This covers the full 16-bit address space (0x0000..0xFFFF), so any address from
        /// ecuMemTop and ecuMemSize can be used as a direct index.
        /// </summary>
        private byte[] ecu_mem = new byte[0x10000];         // ECUから読んだマップ
        private byte[] temp_ecu_mem = new byte[0x10000];    // .binファイルから読んだマップ
        private string[] mapKindStr = new string[3];

        // 読み込み領域 (CB_ECU_IO, CB_ECU_RAM, CB_ECU_ATMOSPHERIC, CB_ECU_UNKNOWN, CB_ECU_ROMの順)
        private string[] ecuRomReadStr = new string[5];
        /// <summary>
        /// Entry i of ecuMemTop, ecuMemSize and ecuMemKind describes the same region, in EcuMemKind
        /// order. The third region runs from 0x2000 to 0x2800, which is 0x801 bytes. All five
        /// regions fit within 0x10000.
        /// </summary>
        private int[] ecuMemTop = new int[5] { 0x0000, 0x1000, 0x2000, 0x4000, 0x8000 };
        private int[] ecuMemSize = new int[5] { 0x0100, 0x0500, 0x0801, 0x0120, 0x8000 };
        private int[] ecuMemKind = new int[5] { (int)EcuMemKind.EIO, (int)EcuMemKind.ERAM, (int)EcuMemKind.EATMOSPHERIC, (int)EcuMemKind.EUNKNOWN, (int)EcuMemKind.EROM };
        private byte[] read_ecu_mem = new byte[0x10000];
        private bool[] read_ecu_mem_valid = new bool[0x10000];
        private bool[] read_ecu_mem_failed = new bool[0x10000];
        private int readEcuMemKind = 0;
        private bool isEcuRomReadRun = false;
        private int ecuDispLines = 16;                      // ダンプの表示行数(表示前の初期値)
        private int ecuDumpPos = 0;

        ////////////////////////////////////////////////////////////////////////////////////////////
        // ECUマップタブ

        private void init_ecu_map_tab()
        {
            mapKindStr[MAP_KIND_FUEL] = Properties.Resources.str_map_fuel;
            mapKindStr[MAP_KIND_TIMING_BASE] = Properties.Resources.str_map_timing_base;
            mapKindStr[MAP_KIND_TIMING_ADVANCE] = Properties.Resources.str_map_timing_advance;

            // 3D表示: カメラと0番目の子(updateMapDataが残す環境光)
            viewport3D.Camera = new PerspectiveCamera(new Point3D(28, 28, 40), new Vector3D(-20.5, -20, -29.5), new Vector3D(0, 1, 0), 60);
            // This light must remain child 0, because updateMapData deletes every child from index
            // 1 upward.
            viewport3D.Children.Add(new ModelVisual3D() { Content = new AmbientLight(Color.FromRgb(0x60, 0x60, 0x60)) });

            // 0番目はECUのメモリ、以降はカレントフォルダの.binファイル
            cb_ecufile.Items.Clear();
            cb_ecufile.Items.Add(Properties.Resources.str_ecu_memory);
            // "." is the process's current directory. Combo index n (n ≥ 1) is the (n-1)th file
            // found.
            foreach (string file in Directory.GetFiles(".", "*.bin"))
            {
                cb_ecufile.Items.Add(Path.GetFileName(file));
            }
            cb_ecufile.SelectedIndex = 0;

            cb_map.Items.Clear();
            for (int i = 0; i < mapKindStr.Length; ++i)
            {
                cb_map.Items.Add(mapKindStr[i]);
            }
            // This relies on mapKindStr being indexed by the MAP_KIND_* constants, so that a combo
            // index equals a map kind.
            cb_map.SelectedIndex = MAP_KIND_FUEL;
        }

        // 回転数軸: rpm = x * 50
        private string getRPMStr(byte val)
        {
            // 0x28 (40) gives "2000"; the largest value, 255, gives "12750".
            return (val * 50).ToString();
        }

        // 負荷軸: load = x
        private string getLOADStr(byte val)
        {
            return val.ToString();
        }
    }

    // マップの1マス(4頂点)
    public class MapQuad
    {
        public Point3D[] vertices;

        // 4頂点a,b,c,dの四角形を三角形(a,b,c)と(c,b,d)で返す
        public Point3D[] this[int a, int b, int c, int d]
        {
            get
            {
                // With a,b,c,d = 0,1,2,3 this returns 0,1,2,2,1,3. Both triangles share the b-c
                // diagonal and have the same winding.
                return new Point3D[] { vertices[a], vertices[b], vertices[c], vertices[c], vertices[b], vertices[d] };
            }
        }
    }
}

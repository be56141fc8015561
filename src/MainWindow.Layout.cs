/*
 * Builds the whole window layout in code rather than in markup. InitializeComponent creates a root
 * grid holding a media element and a tab control, then calls fifteen Build…Tab methods in a fixed
 * order, and each of those appends one tab. Every tab page is a DockPanel filled through the small
 * helpers at the end of the class. Those helpers create the controls, register them by name in the
 * window's name scope, caption them from resource strings and attach the handlers passed in. Each
 * created control is also stored in a field of the partial class, so other parts of the window
 * reach it directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using FTD2XX_NET;
using System.Windows.Documents;
using System.Windows.Threading;

namespace SelectMonitor_for_Windows
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the window in one pass. The name scope is attached first because every Named call
        /// registers into it. The media element is set to Manual, so it neither starts on load nor
        /// stops on unload by itself, and WPF allows explicit Play, Pause and Stop calls only in
        /// that mode. It shares the root grid's single cell with the tab control, which is added
        /// later and so draws above it. The Build calls append tabs, so their order is the
        /// on-screen tab order. SelectionChanged is hooked last, so selection changes raised while
        /// tabs are added do not reach its handler.
        /// </summary>
        public void InitializeComponent()
        {
            NameScope.SetNameScope(this, new NameScope());
            Closed += Window_Closed;

            Grid root = new Grid();
            Content = root;

            camerashutter = Named(new MediaElement(), "camerashutter");
            camerashutter.LoadedBehavior = MediaState.Manual;
            camerashutter.UnloadedBehavior = MediaState.Manual;
            root.Children.Add(camerashutter);

            TabControl = Named(new TabControl(), "TabControl");
            root.Children.Add(TabControl);

            BuildEcuDiagTab();
            BuildEcuInfoTab();
            BuildEcuMapTab();
            BuildEcuRomTab();
            BuildTcuDiagTab();
            BuildTcuInfoTab();
            BuildTcuRomTab();
            BuildAcDiagTab();
            BuildAcInfoTab();
            BuildCcInfoTab();
            BuildCcMemTab();
            Build4wsDiagTab();
            Build4wsInfoTab();
            Build4wsMemTab();
            BuildInfoTab();

            TabControl.SelectionChanged += TabControl_SelectionChanged;
        }

        /// <summary>
        /// Lays out the tab_ecu_diag page in the pattern most pages share. The status line is
        /// docked to the bottom first, so it stays lowest. WrapPanel rows are docked to the top in
        /// the order they are created. The last child added fills whatever space is left, because a
        /// DockPanel fills with its last child by default.
        /// </summary>
        private void BuildEcuDiagTab()
        {
            // CreateTab appends the TabItem to TabControl and returns the empty DockPanel that the
            // following calls fill from the edges inward.
            DockPanel page = CreateTab("tab_ecu_diag", out tab_ecu_diag);
            // Each page has its own numbered status/build pair, so code that updates status text
            // must set each of these fields separately.
            AddStatusLine(page, "tb_status", out tb_status, "tb_build", out tb_build);

            // A WrapPanel lets the row break onto further lines when the window is too narrow for
            // all its controls.
            WrapPanel commands = AddLayoutRow(page);
            // The combo box gets its SelectionChanged handler here, before any items exist, so any
            // items added later will raise it when a selection is made.
            cb_com_ch = AddComboBox(commands, "cb_com_ch", cb_com_ch_SelectionChanged);
            btn_diag = AddButton(commands, "btn_diag", btn_diag_Click);
            btn_list = AddButton(commands, "btn_list", btn_list_Click);
            btn_ecuromid = AddButton(commands, "btn_ecuromid", btn_ecuromid_Click);

            WrapPanel identity = AddLayoutRow(page);
            // AddValueBox puts an unnamed caption before a box only when a resource string with
            // the box's name exists, so one row can mix captioned and bare boxes.
            tb_rom_id = AddValueBox(identity, "tb_rom_id");
            tb_ecu_maker = AddValueBox(identity, "tb_ecu_maker");
            tb_ecu_label = AddValueBox(identity, "tb_ecu_label");
            tb_mcu_type = AddValueBox(identity, "tb_mcu_type");
            tb_register_year = AddValueBox(identity, "tb_register_year");
            tb_origin = AddValueBox(identity, "tb_origin");
            tb_vehicle_name = AddValueBox(identity, "tb_vehicle_name");
            tb_engine_type = AddValueBox(identity, "tb_engine_type");

            // Each error row pairs a value box with the button that acts on it, in a row of its
            // own.
            WrapPanel readErrors = AddLayoutRow(page);
            tb_read_error = AddValueBox(readErrors, "tb_read_error");
            btn_read_error = AddButton(readErrors, "btn_read_error", btn_read_error_Click);

            WrapPanel memErrors = AddLayoutRow(page);
            tb_mem_error = AddValueBox(memErrors, "tb_mem_error");
            btn_mem_error = AddButton(memErrors, "btn_mem_error", btn_mem_error_Click);

            // This is the last child added to the page, so this row fills the remaining height
            // below the earlier rows.
            WrapPanel write = AddLayoutRow(page);
            btn_diag_wr = AddButton(write, "btn_diag_wr", btn_diag_wr_Click);
        }

        /// <summary>
        /// Lays out tab_ecu_info: a command row, one wrap row of named value boxes, four graph
        /// selector combo boxes, and an Image that takes the rest of the page.
        /// </summary>
        private void BuildEcuInfoTab()
        {
            DockPanel page = CreateTab("tab_ecu_info", out tab_ecu_info);
            AddStatusLine(page, "tb_status2", out tb_status2, "tb_build2", out tb_build2);

            WrapPanel commands = AddLayoutRow(page);
            btn_ecu_update = AddButton(commands, "btn_ecu_update", btn_ecu_update_Click);
            btn_ecu_snap = AddButton(commands, "btn_ecu_snap", btn_ecu_snap_Click);

            WrapPanel values = AddLayoutRow(page);
            // All 21 boxes share one WrapPanel, so their line breaks depend on window width; the
            // order of these calls is the reading order on screen.
            tb_bat = AddValueBox(values, "tb_bat");
            tb_speed = AddValueBox(values, "tb_speed");
            tb_rpm = AddValueBox(values, "tb_rpm");
            tb_water = AddValueBox(values, "tb_water");
            tb_advance = AddValueBox(values, "tb_advance");
            tb_airflow = AddValueBox(values, "tb_airflow");
            tb_load = AddValueBox(values, "tb_load");
            tb_throttle = AddValueBox(values, "tb_throttle");
            tb_injector = AddValueBox(values, "tb_injector");
            tb_isc = AddValueBox(values, "tb_isc");
            tb_afr1 = AddValueBox(values, "tb_afr1");
            tb_afr2 = AddValueBox(values, "tb_afr2");
            tb_knock = AddValueBox(values, "tb_knock");
            tb_canister = AddValueBox(values, "tb_canister");
            tb_o2r_curr = AddValueBox(values, "tb_o2r_curr");
            tb_o2r_max = AddValueBox(values, "tb_o2r_max");
            tb_o2r_min = AddValueBox(values, "tb_o2r_min");
            tb_o2l_curr = AddValueBox(values, "tb_o2l_curr");
            tb_o2l_max = AddValueBox(values, "tb_o2l_max");
            tb_o2l_min = AddValueBox(values, "tb_o2l_min");
            tb_atmospheric = AddValueBox(values, "tb_atmospheric");

            WrapPanel graphs = AddLayoutRow(page);
            // Each of the four selectors gets its own SelectionChanged handler rather than a
            // shared one.
            cb_ecu_graph1 = AddComboBox(graphs, "cb_ecu_graph1", cb_ecu_graph1_SelectionChanged);
            cb_ecu_graph2 = AddComboBox(graphs, "cb_ecu_graph2", cb_ecu_graph2_SelectionChanged);
            cb_ecu_graph3 = AddComboBox(graphs, "cb_ecu_graph3", cb_ecu_graph3_SelectionChanged);
            cb_ecu_graph4 = AddComboBox(graphs, "cb_ecu_graph4", cb_ecu_graph4_SelectionChanged);

            // The Image is added last, so it takes all the space left below the rows; its Source
            // is not set here.
            img_ecu = Named(new Image(), "img_ecu");
            page.Children.Add(img_ecu);
        }

        /// <summary>
        /// Lays out tab_ecu_map: a 17 by 17 table whose first row and first column hold headers
        /// around 256 map cells, next to a Canvas and a Viewport3D.
        /// </summary>
        private void BuildEcuMapTab()
        {
            DockPanel page = CreateTab("tab_ecu_map", out tab_ecu_map);
            AddStatusLine(page, "tb_status3", out tb_status3, "tb_build3", out tb_build3);

            WrapPanel commands = AddLayoutRow(page);
            cb_map = AddComboBox(commands, "cb_map", cb_map_SelectionChanged);
            cb_ecufile = AddComboBox(commands, "cb_ecufile", cb_ecufile_SelectionChanged);
            btn_map_read = AddButton(commands, "btn_map_read", btn_map_read_Click);

            // The table column is sized to its content. The two columns after it keep the default
            // star width, so they split the leftover width equally between the canvas and the 3D
            // view.
            Grid area = new Grid();
            area.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            area.ColumnDefinitions.Add(new ColumnDefinition());
            area.ColumnDefinitions.Add(new ColumnDefinition());
            // As the last child of the page, this grid fills everything between the command row
            // and the status line.
            page.Children.Add(area);

            Grid table = new Grid();
            // Each loop pass adds one auto-sized row and one auto-sized column, giving 17 of each.
            // Index 0 holds headers and indices 1 to 16 hold the 16 map positions, so cell (0,0)
            // stays empty.
            for (int i = 0; i < 17; i++)
            {
                table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                table.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            // No Grid.Column is set, so the table sits in column 0, the auto-sized one.
            area.Children.Add(table);

            // Load headers run across row 0 in columns 1 to 16, one column right of the matching
            // map index. tb_loadA, for example, is in column 11, above every cell created with
            // loadIndex 0xA.
            tb_load0 = AddHeaderCell(table, "tb_load0", 0, 1);
            tb_load1 = AddHeaderCell(table, "tb_load1", 0, 2);
            tb_load2 = AddHeaderCell(table, "tb_load2", 0, 3);
            tb_load3 = AddHeaderCell(table, "tb_load3", 0, 4);
            tb_load4 = AddHeaderCell(table, "tb_load4", 0, 5);
            tb_load5 = AddHeaderCell(table, "tb_load5", 0, 6);
            tb_load6 = AddHeaderCell(table, "tb_load6", 0, 7);
            tb_load7 = AddHeaderCell(table, "tb_load7", 0, 8);
            tb_load8 = AddHeaderCell(table, "tb_load8", 0, 9);
            tb_load9 = AddHeaderCell(table, "tb_load9", 0, 10);
            tb_loadA = AddHeaderCell(table, "tb_loadA", 0, 11);
            tb_loadB = AddHeaderCell(table, "tb_loadB", 0, 12);
            tb_loadC = AddHeaderCell(table, "tb_loadC", 0, 13);
            tb_loadD = AddHeaderCell(table, "tb_loadD", 0, 14);
            tb_loadE = AddHeaderCell(table, "tb_loadE", 0, 15);
            tb_loadF = AddHeaderCell(table, "tb_loadF", 0, 16);

            // RPM headers run down column 0 in rows 1 to 16. tb_rpmA, for example, is in row 11,
            // level with every cell created with rpmIndex 0xA.
            tb_rpm0 = AddHeaderCell(table, "tb_rpm0", 1, 0);
            tb_rpm1 = AddHeaderCell(table, "tb_rpm1", 2, 0);
            tb_rpm2 = AddHeaderCell(table, "tb_rpm2", 3, 0);
            tb_rpm3 = AddHeaderCell(table, "tb_rpm3", 4, 0);
            tb_rpm4 = AddHeaderCell(table, "tb_rpm4", 5, 0);
            tb_rpm5 = AddHeaderCell(table, "tb_rpm5", 6, 0);
            tb_rpm6 = AddHeaderCell(table, "tb_rpm6", 7, 0);
            tb_rpm7 = AddHeaderCell(table, "tb_rpm7", 8, 0);
            tb_rpm8 = AddHeaderCell(table, "tb_rpm8", 9, 0);
            tb_rpm9 = AddHeaderCell(table, "tb_rpm9", 10, 0);
            tb_rpmA = AddHeaderCell(table, "tb_rpmA", 11, 0);
            tb_rpmB = AddHeaderCell(table, "tb_rpmB", 12, 0);
            tb_rpmC = AddHeaderCell(table, "tb_rpmC", 13, 0);
            tb_rpmD = AddHeaderCell(table, "tb_rpmD", 14, 0);
            tb_rpmE = AddHeaderCell(table, "tb_rpmE", 15, 0);
            tb_rpmF = AddHeaderCell(table, "tb_rpmF", 16, 0);

            // Each call passes the row index (the tb_rpm position) first and the column index (the
            // tb_load position) second. The two hex digits in each field name repeat those
            // arguments, and AddMapCell builds the registered name from them the same way, so a
            // field name and its registered name match.
            tb_map00 = AddMapCell(table, 0x0, 0x0); tb_map01 = AddMapCell(table, 0x0, 0x1); tb_map02 = AddMapCell(table, 0x0, 0x2); tb_map03 = AddMapCell(table, 0x0, 0x3);
            tb_map04 = AddMapCell(table, 0x0, 0x4); tb_map05 = AddMapCell(table, 0x0, 0x5); tb_map06 = AddMapCell(table, 0x0, 0x6); tb_map07 = AddMapCell(table, 0x0, 0x7);
            tb_map08 = AddMapCell(table, 0x0, 0x8); tb_map09 = AddMapCell(table, 0x0, 0x9); tb_map0A = AddMapCell(table, 0x0, 0xA); tb_map0B = AddMapCell(table, 0x0, 0xB);
            tb_map0C = AddMapCell(table, 0x0, 0xC); tb_map0D = AddMapCell(table, 0x0, 0xD); tb_map0E = AddMapCell(table, 0x0, 0xE); tb_map0F = AddMapCell(table, 0x0, 0xF);
            tb_map10 = AddMapCell(table, 0x1, 0x0); tb_map11 = AddMapCell(table, 0x1, 0x1); tb_map12 = AddMapCell(table, 0x1, 0x2); tb_map13 = AddMapCell(table, 0x1, 0x3);
            tb_map14 = AddMapCell(table, 0x1, 0x4); tb_map15 = AddMapCell(table, 0x1, 0x5); tb_map16 = AddMapCell(table, 0x1, 0x6); tb_map17 = AddMapCell(table, 0x1, 0x7);
            tb_map18 = AddMapCell(table, 0x1, 0x8); tb_map19 = AddMapCell(table, 0x1, 0x9); tb_map1A = AddMapCell(table, 0x1, 0xA); tb_map1B = AddMapCell(table, 0x1, 0xB);
            tb_map1C = AddMapCell(table, 0x1, 0xC); tb_map1D = AddMapCell(table, 0x1, 0xD); tb_map1E = AddMapCell(table, 0x1, 0xE); tb_map1F = AddMapCell(table, 0x1, 0xF);
            tb_map20 = AddMapCell(table, 0x2, 0x0); tb_map21 = AddMapCell(table, 0x2, 0x1); tb_map22 = AddMapCell(table, 0x2, 0x2); tb_map23 = AddMapCell(table, 0x2, 0x3);
            tb_map24 = AddMapCell(table, 0x2, 0x4); tb_map25 = AddMapCell(table, 0x2, 0x5); tb_map26 = AddMapCell(table, 0x2, 0x6); tb_map27 = AddMapCell(table, 0x2, 0x7);
            tb_map28 = AddMapCell(table, 0x2, 0x8); tb_map29 = AddMapCell(table, 0x2, 0x9); tb_map2A = AddMapCell(table, 0x2, 0xA); tb_map2B = AddMapCell(table, 0x2, 0xB);
            tb_map2C = AddMapCell(table, 0x2, 0xC); tb_map2D = AddMapCell(table, 0x2, 0xD); tb_map2E = AddMapCell(table, 0x2, 0xE); tb_map2F = AddMapCell(table, 0x2, 0xF);
            tb_map30 = AddMapCell(table, 0x3, 0x0); tb_map31 = AddMapCell(table, 0x3, 0x1); tb_map32 = AddMapCell(table, 0x3, 0x2); tb_map33 = AddMapCell(table, 0x3, 0x3);
            tb_map34 = AddMapCell(table, 0x3, 0x4); tb_map35 = AddMapCell(table, 0x3, 0x5); tb_map36 = AddMapCell(table, 0x3, 0x6); tb_map37 = AddMapCell(table, 0x3, 0x7);
            tb_map38 = AddMapCell(table, 0x3, 0x8); tb_map39 = AddMapCell(table, 0x3, 0x9); tb_map3A = AddMapCell(table, 0x3, 0xA); tb_map3B = AddMapCell(table, 0x3, 0xB);
            tb_map3C = AddMapCell(table, 0x3, 0xC); tb_map3D = AddMapCell(table, 0x3, 0xD); tb_map3E = AddMapCell(table, 0x3, 0xE); tb_map3F = AddMapCell(table, 0x3, 0xF);
            tb_map40 = AddMapCell(table, 0x4, 0x0); tb_map41 = AddMapCell(table, 0x4, 0x1); tb_map42 = AddMapCell(table, 0x4, 0x2); tb_map43 = AddMapCell(table, 0x4, 0x3);
            tb_map44 = AddMapCell(table, 0x4, 0x4); tb_map45 = AddMapCell(table, 0x4, 0x5); tb_map46 = AddMapCell(table, 0x4, 0x6); tb_map47 = AddMapCell(table, 0x4, 0x7);
            tb_map48 = AddMapCell(table, 0x4, 0x8); tb_map49 = AddMapCell(table, 0x4, 0x9); tb_map4A = AddMapCell(table, 0x4, 0xA); tb_map4B = AddMapCell(table, 0x4, 0xB);
            tb_map4C = AddMapCell(table, 0x4, 0xC); tb_map4D = AddMapCell(table, 0x4, 0xD); tb_map4E = AddMapCell(table, 0x4, 0xE); tb_map4F = AddMapCell(table, 0x4, 0xF);
            tb_map50 = AddMapCell(table, 0x5, 0x0); tb_map51 = AddMapCell(table, 0x5, 0x1); tb_map52 = AddMapCell(table, 0x5, 0x2); tb_map53 = AddMapCell(table, 0x5, 0x3);
            tb_map54 = AddMapCell(table, 0x5, 0x4); tb_map55 = AddMapCell(table, 0x5, 0x5); tb_map56 = AddMapCell(table, 0x5, 0x6); tb_map57 = AddMapCell(table, 0x5, 0x7);
            tb_map58 = AddMapCell(table, 0x5, 0x8); tb_map59 = AddMapCell(table, 0x5, 0x9); tb_map5A = AddMapCell(table, 0x5, 0xA); tb_map5B = AddMapCell(table, 0x5, 0xB);
            tb_map5C = AddMapCell(table, 0x5, 0xC); tb_map5D = AddMapCell(table, 0x5, 0xD); tb_map5E = AddMapCell(table, 0x5, 0xE); tb_map5F = AddMapCell(table, 0x5, 0xF);
            tb_map60 = AddMapCell(table, 0x6, 0x0); tb_map61 = AddMapCell(table, 0x6, 0x1); tb_map62 = AddMapCell(table, 0x6, 0x2); tb_map63 = AddMapCell(table, 0x6, 0x3);
            tb_map64 = AddMapCell(table, 0x6, 0x4); tb_map65 = AddMapCell(table, 0x6, 0x5); tb_map66 = AddMapCell(table, 0x6, 0x6); tb_map67 = AddMapCell(table, 0x6, 0x7);
            tb_map68 = AddMapCell(table, 0x6, 0x8); tb_map69 = AddMapCell(table, 0x6, 0x9); tb_map6A = AddMapCell(table, 0x6, 0xA); tb_map6B = AddMapCell(table, 0x6, 0xB);
            tb_map6C = AddMapCell(table, 0x6, 0xC); tb_map6D = AddMapCell(table, 0x6, 0xD); tb_map6E = AddMapCell(table, 0x6, 0xE); tb_map6F = AddMapCell(table, 0x6, 0xF);
            tb_map70 = AddMapCell(table, 0x7, 0x0); tb_map71 = AddMapCell(table, 0x7, 0x1); tb_map72 = AddMapCell(table, 0x7, 0x2); tb_map73 = AddMapCell(table, 0x7, 0x3);
            tb_map74 = AddMapCell(table, 0x7, 0x4); tb_map75 = AddMapCell(table, 0x7, 0x5); tb_map76 = AddMapCell(table, 0x7, 0x6); tb_map77 = AddMapCell(table, 0x7, 0x7);
            tb_map78 = AddMapCell(table, 0x7, 0x8); tb_map79 = AddMapCell(table, 0x7, 0x9); tb_map7A = AddMapCell(table, 0x7, 0xA); tb_map7B = AddMapCell(table, 0x7, 0xB);
            tb_map7C = AddMapCell(table, 0x7, 0xC); tb_map7D = AddMapCell(table, 0x7, 0xD); tb_map7E = AddMapCell(table, 0x7, 0xE); tb_map7F = AddMapCell(table, 0x7, 0xF);
            tb_map80 = AddMapCell(table, 0x8, 0x0); tb_map81 = AddMapCell(table, 0x8, 0x1); tb_map82 = AddMapCell(table, 0x8, 0x2); tb_map83 = AddMapCell(table, 0x8, 0x3);
            tb_map84 = AddMapCell(table, 0x8, 0x4); tb_map85 = AddMapCell(table, 0x8, 0x5); tb_map86 = AddMapCell(table, 0x8, 0x6); tb_map87 = AddMapCell(table, 0x8, 0x7);
            tb_map88 = AddMapCell(table, 0x8, 0x8); tb_map89 = AddMapCell(table, 0x8, 0x9); tb_map8A = AddMapCell(table, 0x8, 0xA); tb_map8B = AddMapCell(table, 0x8, 0xB);
            tb_map8C = AddMapCell(table, 0x8, 0xC); tb_map8D = AddMapCell(table, 0x8, 0xD); tb_map8E = AddMapCell(table, 0x8, 0xE); tb_map8F = AddMapCell(table, 0x8, 0xF);
            tb_map90 = AddMapCell(table, 0x9, 0x0); tb_map91 = AddMapCell(table, 0x9, 0x1); tb_map92 = AddMapCell(table, 0x9, 0x2); tb_map93 = AddMapCell(table, 0x9, 0x3);
            tb_map94 = AddMapCell(table, 0x9, 0x4); tb_map95 = AddMapCell(table, 0x9, 0x5); tb_map96 = AddMapCell(table, 0x9, 0x6); tb_map97 = AddMapCell(table, 0x9, 0x7);
            tb_map98 = AddMapCell(table, 0x9, 0x8); tb_map99 = AddMapCell(table, 0x9, 0x9); tb_map9A = AddMapCell(table, 0x9, 0xA); tb_map9B = AddMapCell(table, 0x9, 0xB);
            tb_map9C = AddMapCell(table, 0x9, 0xC); tb_map9D = AddMapCell(table, 0x9, 0xD); tb_map9E = AddMapCell(table, 0x9, 0xE); tb_map9F = AddMapCell(table, 0x9, 0xF);
            tb_mapA0 = AddMapCell(table, 0xA, 0x0); tb_mapA1 = AddMapCell(table, 0xA, 0x1); tb_mapA2 = AddMapCell(table, 0xA, 0x2); tb_mapA3 = AddMapCell(table, 0xA, 0x3);
            tb_mapA4 = AddMapCell(table, 0xA, 0x4); tb_mapA5 = AddMapCell(table, 0xA, 0x5); tb_mapA6 = AddMapCell(table, 0xA, 0x6); tb_mapA7 = AddMapCell(table, 0xA, 0x7);
            tb_mapA8 = AddMapCell(table, 0xA, 0x8); tb_mapA9 = AddMapCell(table, 0xA, 0x9); tb_mapAA = AddMapCell(table, 0xA, 0xA); tb_mapAB = AddMapCell(table, 0xA, 0xB);
            tb_mapAC = AddMapCell(table, 0xA, 0xC); tb_mapAD = AddMapCell(table, 0xA, 0xD); tb_mapAE = AddMapCell(table, 0xA, 0xE); tb_mapAF = AddMapCell(table, 0xA, 0xF);
            tb_mapB0 = AddMapCell(table, 0xB, 0x0); tb_mapB1 = AddMapCell(table, 0xB, 0x1); tb_mapB2 = AddMapCell(table, 0xB, 0x2); tb_mapB3 = AddMapCell(table, 0xB, 0x3);
            tb_mapB4 = AddMapCell(table, 0xB, 0x4); tb_mapB5 = AddMapCell(table, 0xB, 0x5); tb_mapB6 = AddMapCell(table, 0xB, 0x6); tb_mapB7 = AddMapCell(table, 0xB, 0x7);
            tb_mapB8 = AddMapCell(table, 0xB, 0x8); tb_mapB9 = AddMapCell(table, 0xB, 0x9); tb_mapBA = AddMapCell(table, 0xB, 0xA); tb_mapBB = AddMapCell(table, 0xB, 0xB);
            tb_mapBC = AddMapCell(table, 0xB, 0xC); tb_mapBD = AddMapCell(table, 0xB, 0xD); tb_mapBE = AddMapCell(table, 0xB, 0xE); tb_mapBF = AddMapCell(table, 0xB, 0xF);
            tb_mapC0 = AddMapCell(table, 0xC, 0x0); tb_mapC1 = AddMapCell(table, 0xC, 0x1); tb_mapC2 = AddMapCell(table, 0xC, 0x2); tb_mapC3 = AddMapCell(table, 0xC, 0x3);
            tb_mapC4 = AddMapCell(table, 0xC, 0x4); tb_mapC5 = AddMapCell(table, 0xC, 0x5); tb_mapC6 = AddMapCell(table, 0xC, 0x6); tb_mapC7 = AddMapCell(table, 0xC, 0x7);
            tb_mapC8 = AddMapCell(table, 0xC, 0x8); tb_mapC9 = AddMapCell(table, 0xC, 0x9); tb_mapCA = AddMapCell(table, 0xC, 0xA); tb_mapCB = AddMapCell(table, 0xC, 0xB);
            tb_mapCC = AddMapCell(table, 0xC, 0xC); tb_mapCD = AddMapCell(table, 0xC, 0xD); tb_mapCE = AddMapCell(table, 0xC, 0xE); tb_mapCF = AddMapCell(table, 0xC, 0xF);
            tb_mapD0 = AddMapCell(table, 0xD, 0x0); tb_mapD1 = AddMapCell(table, 0xD, 0x1); tb_mapD2 = AddMapCell(table, 0xD, 0x2); tb_mapD3 = AddMapCell(table, 0xD, 0x3);
            tb_mapD4 = AddMapCell(table, 0xD, 0x4); tb_mapD5 = AddMapCell(table, 0xD, 0x5); tb_mapD6 = AddMapCell(table, 0xD, 0x6); tb_mapD7 = AddMapCell(table, 0xD, 0x7);
            tb_mapD8 = AddMapCell(table, 0xD, 0x8); tb_mapD9 = AddMapCell(table, 0xD, 0x9); tb_mapDA = AddMapCell(table, 0xD, 0xA); tb_mapDB = AddMapCell(table, 0xD, 0xB);
            tb_mapDC = AddMapCell(table, 0xD, 0xC); tb_mapDD = AddMapCell(table, 0xD, 0xD); tb_mapDE = AddMapCell(table, 0xD, 0xE); tb_mapDF = AddMapCell(table, 0xD, 0xF);
            tb_mapE0 = AddMapCell(table, 0xE, 0x0); tb_mapE1 = AddMapCell(table, 0xE, 0x1); tb_mapE2 = AddMapCell(table, 0xE, 0x2); tb_mapE3 = AddMapCell(table, 0xE, 0x3);
            tb_mapE4 = AddMapCell(table, 0xE, 0x4); tb_mapE5 = AddMapCell(table, 0xE, 0x5); tb_mapE6 = AddMapCell(table, 0xE, 0x6); tb_mapE7 = AddMapCell(table, 0xE, 0x7);
            tb_mapE8 = AddMapCell(table, 0xE, 0x8); tb_mapE9 = AddMapCell(table, 0xE, 0x9); tb_mapEA = AddMapCell(table, 0xE, 0xA); tb_mapEB = AddMapCell(table, 0xE, 0xB);
            tb_mapEC = AddMapCell(table, 0xE, 0xC); tb_mapED = AddMapCell(table, 0xE, 0xD); tb_mapEE = AddMapCell(table, 0xE, 0xE); tb_mapEF = AddMapCell(table, 0xE, 0xF);
            tb_mapF0 = AddMapCell(table, 0xF, 0x0); tb_mapF1 = AddMapCell(table, 0xF, 0x1); tb_mapF2 = AddMapCell(table, 0xF, 0x2); tb_mapF3 = AddMapCell(table, 0xF, 0x3);
            tb_mapF4 = AddMapCell(table, 0xF, 0x4); tb_mapF5 = AddMapCell(table, 0xF, 0x5); tb_mapF6 = AddMapCell(table, 0xF, 0x6); tb_mapF7 = AddMapCell(table, 0xF, 0x7);
            tb_mapF8 = AddMapCell(table, 0xF, 0x8); tb_mapF9 = AddMapCell(table, 0xF, 0x9); tb_mapFA = AddMapCell(table, 0xF, 0xA); tb_mapFB = AddMapCell(table, 0xF, 0xB);
            tb_mapFC = AddMapCell(table, 0xF, 0xC); tb_mapFD = AddMapCell(table, 0xF, 0xD); tb_mapFE = AddMapCell(table, 0xF, 0xE); tb_mapFF = AddMapCell(table, 0xF, 0xF);

            // The canvas goes in column 1 of the area grid, the first of the two equal star
            // columns.
            can_map = Named(new Canvas(), "can_map");
            Grid.SetColumn(can_map, 1);
            area.Children.Add(can_map);

            // The 3D view goes in column 2 and shares the star-sized width equally with the
            // canvas.
            viewport3D = Named(new Viewport3D(), "viewport3D");
            Grid.SetColumn(viewport3D, 2);
            area.Children.Add(viewport3D);
        }

        /// <summary>
        /// Lays out tab_ecu_rom: a selector with read and save buttons on top, a progress strip
        /// above the status line, a vertical scroll bar on the right, and a RichTextBox filling the
        /// rest.
        /// </summary>
        private void BuildEcuRomTab()
        {
            DockPanel page = CreateTab("tab_ecu_rom", out tab_ecu_rom);
            AddStatusLine(page, "tb_status4", out tb_status4, "tb_build4", out tb_build4);

            WrapPanel commands = AddLayoutRow(page);
            cb_ecu_rom = AddComboBox(commands, "cb_ecu_rom", cb_ecu_rom_SelectionChanged);
            btn_ecu_rom_read = AddButton(commands, "btn_ecu_rom_read", btn_ecu_rom_read_Click);
            btn_ecu_rom_save = AddButton(commands, "btn_ecu_rom_save", btn_ecu_rom_save_Click);

            // This strip is docked to the bottom after the status line, so it sits directly above
            // it.
            DockPanel progress = DockAt(page, new DockPanel(), Dock.Bottom);
            // Children docked Right are placed from the right edge inward in the order added: the
            // checksum box ends up rightmost, its title to its left, then the progress text. If
            // AddValueBox adds a caption, that caption has no dock set and takes DockPanel's
            // default of Left.
            tb_ecu_checksum = AddValueBox(progress, "tb_ecu_checksum");
            DockPanel.SetDock(tb_ecu_checksum, Dock.Right);
            tb_ecu_checksum_title = AddTextBlock(progress, "tb_ecu_checksum_title");
            DockPanel.SetDock(tb_ecu_checksum_title, Dock.Right);
            tb_ecu_rom_read_progress = AddTextBlock(progress, "tb_ecu_rom_read_progress");
            DockPanel.SetDock(tb_ecu_rom_read_progress, Dock.Right);
            // The bar is added last with no dock, so it stretches over whatever width the
            // right-docked texts leave.
            pb_ecu_rom_read = AddProgressBar(progress, "pb_ecu_rom_read", pb_ecu_rom_read_ValueChanged);

            // A ScrollBar is vertical by default. It is docked Right before the RichTextBox is
            // added, so the dump view fills the space to its left. Nothing here links the bar to
            // the text box; that connection rests on the ValueChanged handler.
            sc_ecu_rom = AddScrollBar(page, "sc_ecu_rom", sc_ecu_rom_ValueChanged);
            // This is the last child of the page, so it fills the area between the top row, the
            // scroll bar and the progress strip.
            rtb_ecu_mem_dump = Named(new RichTextBox(), "rtb_ecu_mem_dump");
            page.Children.Add(rtb_ecu_mem_dump);
        }

        /// <summary>
        /// Follows the tab_ecu_diag layout with the tcu fields. Separate current and previous rows
        /// each hold a value box and a clear button.
        /// </summary>
        private void BuildTcuDiagTab()
        {
            DockPanel page = CreateTab("tab_tcu_diag", out tab_tcu_diag);
            AddStatusLine(page, "tb_status5", out tb_status5, "tb_build5", out tb_build5);

            WrapPanel commands = AddLayoutRow(page);
            btn_tcu_diag = AddButton(commands, "btn_tcu_diag", btn_tcu_diag_Click);
            btn_tcu_list = AddButton(commands, "btn_tcu_list", btn_tcu_list_Click);
            btn_tcuromid = AddButton(commands, "btn_tcuromid", btn_tcuromid_Click);

            // The identity row holds eight boxes, in the same order as the tab_ecu_diag identity
            // row.
            WrapPanel identity = AddLayoutRow(page);
            tb_tcu_rom_id = AddValueBox(identity, "tb_tcu_rom_id");
            tb_tcu_maker = AddValueBox(identity, "tb_tcu_maker");
            tb_tcu_label = AddValueBox(identity, "tb_tcu_label");
            tb_tcu_mcu_type = AddValueBox(identity, "tb_tcu_mcu_type");
            tb_tcu_register_year = AddValueBox(identity, "tb_tcu_register_year");
            tb_tcu_origin = AddValueBox(identity, "tb_tcu_origin");
            tb_tcu_vehicle_name = AddValueBox(identity, "tb_tcu_vehicle_name");
            tb_tcu_type = AddValueBox(identity, "tb_tcu_type");

            WrapPanel current = AddLayoutRow(page);
            tb_TCU_curr = AddValueBox(current, "tb_TCU_curr");
            btn_TCU_curr_clr = AddButton(current, "btn_TCU_curr_clr", btn_TCU_curr_clr_Click);

            WrapPanel previous = AddLayoutRow(page);
            tb_TCU_prev = AddValueBox(previous, "tb_TCU_prev");
            btn_TCU_prev_clr = AddButton(previous, "btn_TCU_prev_clr", btn_TCU_prev_clr_Click);

            WrapPanel write = AddLayoutRow(page);
            // The field is btn_TCU_wr but its handler is btn_tcu_diag_wr_Click, so a search by
            // either name alone will not find the other. Being the last row, it fills the
            // remaining height.
            btn_TCU_wr = AddButton(write, "btn_TCU_wr", btn_tcu_diag_wr_Click);
        }

        /// <summary>
        /// Same structure as tab_ecu_info: a command row, 18 value boxes in one wrap row, four
        /// graph selectors and an Image that fills the rest.
        /// </summary>
        private void BuildTcuInfoTab()
        {
            DockPanel page = CreateTab("tab_tcu_info", out tab_tcu_info);
            AddStatusLine(page, "tb_status6", out tb_status6, "tb_build6", out tb_build6);

            WrapPanel commands = AddLayoutRow(page);
            btn_tcu_update = AddButton(commands, "btn_tcu_update", btn_tcu_update_Click);
            btn_tcu_snap = AddButton(commands, "btn_tcu_snap", btn_tcu_snap_Click);

            WrapPanel values = AddLayoutRow(page);
            tb_tcu_bat = AddValueBox(values, "tb_tcu_bat");
            tb_tcu_speed1 = AddValueBox(values, "tb_tcu_speed1");
            tb_tcu_speed2 = AddValueBox(values, "tb_tcu_speed2");
            tb_tcu_rpm = AddValueBox(values, "tb_tcu_rpm");
            tb_tcu_atf_temp = AddValueBox(values, "tb_tcu_atf_temp");
            tb_tcu_throttle = AddValueBox(values, "tb_tcu_throttle");
            tb_tcu_gear_pos = AddValueBox(values, "tb_tcu_gear_pos");
            tb_tcu_line_pressure = AddValueBox(values, "tb_tcu_line_pressure");
            tb_tcu_lock_up = AddValueBox(values, "tb_tcu_lock_up");
            tb_tcu_4wd = AddValueBox(values, "tb_tcu_4wd");
            tb_tcu_atmospheric = AddValueBox(values, "tb_tcu_atmospheric");
            tb_tcu_lever = AddValueBox(values, "tb_tcu_lever");
            tb_tcu_diff_lock = AddValueBox(values, "tb_tcu_diff_lock");
            tb_tcu_power_mode = AddValueBox(values, "tb_tcu_power_mode");
            tb_tcu_cruise_ctrl = AddValueBox(values, "tb_tcu_cruise_ctrl");
            tb_tcu_abs = AddValueBox(values, "tb_tcu_abs");
            tb_tcu_manu = AddValueBox(values, "tb_tcu_manu");
            tb_tcu_brake = AddValueBox(values, "tb_tcu_brake");

            WrapPanel graphs = AddLayoutRow(page);
            cb_tcu_graph1 = AddComboBox(graphs, "cb_tcu_graph1", cb_tcu_graph1_SelectionChanged);
            cb_tcu_graph2 = AddComboBox(graphs, "cb_tcu_graph2", cb_tcu_graph2_SelectionChanged);
            cb_tcu_graph3 = AddComboBox(graphs, "cb_tcu_graph3", cb_tcu_graph3_SelectionChanged);
            cb_tcu_graph4 = AddComboBox(graphs, "cb_tcu_graph4", cb_tcu_graph4_SelectionChanged);

            // The Image is the last child, so it fills the page below the rows.
            img_tcu = Named(new Image(), "img_tcu");
            page.Children.Add(img_tcu);
        }

        /// <summary>
        /// Like tab_ecu_rom, but with an extra load button and no checksum title text, so the
        /// progress strip has only the checksum box and the progress text on its right side.
        /// </summary>
        private void BuildTcuRomTab()
        {
            DockPanel page = CreateTab("tab_tcu_rom", out tab_tcu_rom);
            AddStatusLine(page, "tb_status7", out tb_status7, "tb_build7", out tb_build7);

            WrapPanel commands = AddLayoutRow(page);
            cb_tcu_rom = AddComboBox(commands, "cb_tcu_rom", cb_tcu_rom_SelectionChanged);
            btn_tcu_rom_read = AddButton(commands, "btn_tcu_rom_read", btn_tcu_rom_read_Click);
            btn_tcu_rom_save = AddButton(commands, "btn_tcu_rom_save", btn_tcu_rom_save_Click);
            btn_tcu_rom_load = AddButton(commands, "btn_tcu_rom_load", btn_tcu_rom_load_Click);

            DockPanel progress = DockAt(page, new DockPanel(), Dock.Bottom);
            // These are right-docked in order: the checksum box is rightmost and the progress text
            // sits to its left. The bar added next then fills the rest.
            tb_tcu_checksum = AddValueBox(progress, "tb_tcu_checksum");
            DockPanel.SetDock(tb_tcu_checksum, Dock.Right);
            tb_tcu_rom_read_progress = AddTextBlock(progress, "tb_tcu_rom_read_progress");
            DockPanel.SetDock(tb_tcu_rom_read_progress, Dock.Right);
            pb_tcu_rom_read = AddProgressBar(progress, "pb_tcu_rom_read", pb_tcu_rom_read_ValueChanged);

            // Docked Right before the dump view is added, so the RichTextBox fills the space that
            // remains.
            sc_tcu_rom = AddScrollBar(page, "sc_tcu_rom", sc_tcu_rom_ValueChanged);
            rtb_tcu_mem_dump = Named(new RichTextBox(), "rtb_tcu_mem_dump");
            page.Children.Add(rtb_tcu_mem_dump);
        }

        /// <summary>
        /// A smaller diagnosis page with two command buttons and one row holding a box and a clear
        /// button, and no identity row. Its status pair is numbered 15 even though this tab comes
        /// before tab_ac_info, which uses 8.
        /// </summary>
        private void BuildAcDiagTab()
        {
            DockPanel page = CreateTab("tab_ac_diag", out tab_ac_diag);
            AddStatusLine(page, "tb_status15", out tb_status15, "tb_build15", out tb_build15);

            WrapPanel commands = AddLayoutRow(page);
            btn_ac_diag = AddButton(commands, "btn_ac_diag", btn_ac_diag_Click);
            btn_ac_list = AddButton(commands, "btn_ac_list", btn_ac_list_Click);

            // This is the last row added, so it fills the remaining height of the page.
            WrapPanel previous = AddLayoutRow(page);
            tb_ac_prev = AddValueBox(previous, "tb_ac_prev");
            btn_ac_prev_clr = AddButton(previous, "btn_ac_prev_clr", btn_ac_prev_clr_Click);
        }

        /// <summary>
        /// Same info-page structure as the other info tabs, with 18 generically named value boxes.
        /// </summary>
        private void BuildAcInfoTab()
        {
            DockPanel page = CreateTab("tab_ac_info", out tab_ac_info);
            AddStatusLine(page, "tb_status8", out tb_status8, "tb_build8", out tb_build8);

            WrapPanel commands = AddLayoutRow(page);
            btn_ac_update = AddButton(commands, "btn_ac_update", btn_ac_update_Click);
            btn_ac_snap = AddButton(commands, "btn_ac_snap", btn_ac_snap_Click);

            WrapPanel values = AddLayoutRow(page);
            // The two-digit suffixes run 01–06, 11–16 and 21–26. The gaps in that numbering exist
            // only in the names; the boxes are placed one after another in the same wrap row.
            tb_ac01 = AddValueBox(values, "tb_ac01");
            tb_ac02 = AddValueBox(values, "tb_ac02");
            tb_ac03 = AddValueBox(values, "tb_ac03");
            tb_ac04 = AddValueBox(values, "tb_ac04");
            tb_ac05 = AddValueBox(values, "tb_ac05");
            tb_ac06 = AddValueBox(values, "tb_ac06");
            tb_ac11 = AddValueBox(values, "tb_ac11");
            tb_ac12 = AddValueBox(values, "tb_ac12");
            tb_ac13 = AddValueBox(values, "tb_ac13");
            tb_ac14 = AddValueBox(values, "tb_ac14");
            tb_ac15 = AddValueBox(values, "tb_ac15");
            tb_ac16 = AddValueBox(values, "tb_ac16");
            tb_ac21 = AddValueBox(values, "tb_ac21");
            tb_ac22 = AddValueBox(values, "tb_ac22");
            tb_ac23 = AddValueBox(values, "tb_ac23");
            tb_ac24 = AddValueBox(values, "tb_ac24");
            tb_ac25 = AddValueBox(values, "tb_ac25");
            tb_ac26 = AddValueBox(values, "tb_ac26");

            WrapPanel graphs = AddLayoutRow(page);
            cb_ac_graph1 = AddComboBox(graphs, "cb_ac_graph1", cb_ac_graph1_SelectionChanged);
            cb_ac_graph2 = AddComboBox(graphs, "cb_ac_graph2", cb_ac_graph2_SelectionChanged);
            cb_ac_graph3 = AddComboBox(graphs, "cb_ac_graph3", cb_ac_graph3_SelectionChanged);
            cb_ac_graph4 = AddComboBox(graphs, "cb_ac_graph4", cb_ac_graph4_SelectionChanged);

            // The Image is the last child, so it fills the space below the graph selectors.
            img_ac = Named(new Image(), "img_ac");
            page.Children.Add(img_ac);
        }

        /// <summary>
        /// Same info-page structure, with 11 value boxes numbered 01–05, 11–15 and 21.
        /// </summary>
        private void BuildCcInfoTab()
        {
            DockPanel page = CreateTab("tab_cc_info", out tab_cc_info);
            AddStatusLine(page, "tb_status9", out tb_status9, "tb_build9", out tb_build9);

            WrapPanel commands = AddLayoutRow(page);
            btn_cc_update = AddButton(commands, "btn_cc_update", btn_cc_update_Click);
            btn_cc_snap = AddButton(commands, "btn_cc_snap", btn_cc_snap_Click);

            WrapPanel values = AddLayoutRow(page);
            tb_cc01 = AddValueBox(values, "tb_cc01");
            tb_cc02 = AddValueBox(values, "tb_cc02");
            tb_cc03 = AddValueBox(values, "tb_cc03");
            tb_cc04 = AddValueBox(values, "tb_cc04");
            tb_cc05 = AddValueBox(values, "tb_cc05");
            tb_cc11 = AddValueBox(values, "tb_cc11");
            tb_cc12 = AddValueBox(values, "tb_cc12");
            tb_cc13 = AddValueBox(values, "tb_cc13");
            tb_cc14 = AddValueBox(values, "tb_cc14");
            tb_cc15 = AddValueBox(values, "tb_cc15");
            tb_cc21 = AddValueBox(values, "tb_cc21");

            WrapPanel graphs = AddLayoutRow(page);
            cb_cc_graph1 = AddComboBox(graphs, "cb_cc_graph1", cb_cc_graph1_SelectionChanged);
            cb_cc_graph2 = AddComboBox(graphs, "cb_cc_graph2", cb_cc_graph2_SelectionChanged);
            cb_cc_graph3 = AddComboBox(graphs, "cb_cc_graph3", cb_cc_graph3_SelectionChanged);
            cb_cc_graph4 = AddComboBox(graphs, "cb_cc_graph4", cb_cc_graph4_SelectionChanged);

            // The Image is added last and takes the remaining height.
            img_cc = Named(new Image(), "img_cc");
            page.Children.Add(img_cc);
        }

        /// <summary>
        /// A memory page with no scroll bar and no checksum: the progress strip holds only the
        /// progress text on the right and the bar, and the RichTextBox fills the rest.
        /// </summary>
        private void BuildCcMemTab()
        {
            DockPanel page = CreateTab("tab_cc_mem", out tab_cc_mem);
            AddStatusLine(page, "tb_status10", out tb_status10, "tb_build10", out tb_build10);

            WrapPanel commands = AddLayoutRow(page);
            cb_cc_rom = AddComboBox(commands, "cb_cc_rom", cb_cc_rom_SelectionChanged);
            btn_cc_rom_read = AddButton(commands, "btn_cc_rom_read", btn_cc_rom_read_Click);
            btn_cc_rom_save = AddButton(commands, "btn_cc_rom_save", btn_cc_rom_save_Click);

            // This strip is docked to the bottom after the status line, so it sits directly above
            // it.
            DockPanel progress = DockAt(page, new DockPanel(), Dock.Bottom);
            tb_cc_rom_read_progress = AddTextBlock(progress, "tb_cc_rom_read_progress");
            DockPanel.SetDock(tb_cc_rom_read_progress, Dock.Right);
            pb_cc_rom_read = AddProgressBar(progress, "pb_cc_rom_read", pb_cc_rom_read_ValueChanged);

            // The dump view is the last child and fills everything above the progress strip.
            rtb_cc_mem_dump = Named(new RichTextBox(), "rtb_cc_mem_dump");
            page.Children.Add(rtb_cc_mem_dump);
        }

        /// <summary>
        /// A diagnosis page whose current row has only a value box, while its previous row also has
        /// a clear button.
        /// </summary>
        private void Build4wsDiagTab()
        {
            DockPanel page = CreateTab("tab_4ws_diag", out tab_4ws_diag);
            AddStatusLine(page, "tb_status12", out tb_status12, "tb_build12", out tb_build12);

            WrapPanel commands = AddLayoutRow(page);
            btn_4ws_diag = AddButton(commands, "btn_4ws_diag", btn_4ws_diag_Click);
            btn_4ws_list = AddButton(commands, "btn_4ws_list", btn_4ws_list_Click);

            WrapPanel current = AddLayoutRow(page);
            tb_4ws_curr = AddValueBox(current, "tb_4ws_curr");

            // This is the last row added, so it fills the remaining height.
            WrapPanel previous = AddLayoutRow(page);
            tb_4ws_prev = AddValueBox(previous, "tb_4ws_prev");
            btn_4ws_prev_clr = AddButton(previous, "btn_4ws_prev_clr", btn_4ws_prev_clr_Click);
        }

        /// <summary>
        /// Same info-page structure, with 13 value boxes numbered 01–05, 11–15 and 21–23.
        /// </summary>
        private void Build4wsInfoTab()
        {
            DockPanel page = CreateTab("tab_4ws_info", out tab_4ws_info);
            AddStatusLine(page, "tb_status11", out tb_status11, "tb_build11", out tb_build11);

            WrapPanel commands = AddLayoutRow(page);
            btn_4ws_update = AddButton(commands, "btn_4ws_update", btn_4ws_update_Click);
            btn_4ws_snap = AddButton(commands, "btn_4ws_snap", btn_4ws_snap_Click);

            WrapPanel values = AddLayoutRow(page);
            tb_4ws01 = AddValueBox(values, "tb_4ws01");
            tb_4ws02 = AddValueBox(values, "tb_4ws02");
            tb_4ws03 = AddValueBox(values, "tb_4ws03");
            tb_4ws04 = AddValueBox(values, "tb_4ws04");
            tb_4ws05 = AddValueBox(values, "tb_4ws05");
            tb_4ws11 = AddValueBox(values, "tb_4ws11");
            tb_4ws12 = AddValueBox(values, "tb_4ws12");
            tb_4ws13 = AddValueBox(values, "tb_4ws13");
            tb_4ws14 = AddValueBox(values, "tb_4ws14");
            tb_4ws15 = AddValueBox(values, "tb_4ws15");
            tb_4ws21 = AddValueBox(values, "tb_4ws21");
            tb_4ws22 = AddValueBox(values, "tb_4ws22");
            tb_4ws23 = AddValueBox(values, "tb_4ws23");

            WrapPanel graphs = AddLayoutRow(page);
            cb_4ws_graph1 = AddComboBox(graphs, "cb_4ws_graph1", cb_4ws_graph1_SelectionChanged);
            cb_4ws_graph2 = AddComboBox(graphs, "cb_4ws_graph2", cb_4ws_graph2_SelectionChanged);
            cb_4ws_graph3 = AddComboBox(graphs, "cb_4ws_graph3", cb_4ws_graph3_SelectionChanged);
            cb_4ws_graph4 = AddComboBox(graphs, "cb_4ws_graph4", cb_4ws_graph4_SelectionChanged);

            // The Image is the last child, so it fills the page below the graph selectors.
            img_4ws = Named(new Image(), "img_4ws");
            page.Children.Add(img_4ws);
        }

        /// <summary>
        /// Same layout as tab_tcu_rom without the checksum: read, save and load buttons, a progress
        /// strip, a scroll bar on the right and a dump view that fills the rest.
        /// </summary>
        private void Build4wsMemTab()
        {
            DockPanel page = CreateTab("tab_4ws_mem", out tab_4ws_mem);
            AddStatusLine(page, "tb_status13", out tb_status13, "tb_build13", out tb_build13);

            WrapPanel commands = AddLayoutRow(page);
            btn_4ws_mem_read = AddButton(commands, "btn_4ws_mem_read", btn_4ws_mem_read_Click);
            btn_4ws_mem_save = AddButton(commands, "btn_4ws_mem_save", btn_4ws_mem_save_Click);
            btn_4ws_mem_load = AddButton(commands, "btn_4ws_mem_load", btn_4ws_mem_load_Click);

            DockPanel progress = DockAt(page, new DockPanel(), Dock.Bottom);
            tb_4ws_mem_read_progress = AddTextBlock(progress, "tb_4ws_mem_read_progress");
            DockPanel.SetDock(tb_4ws_mem_read_progress, Dock.Right);
            pb_4ws_mem_read = AddProgressBar(progress, "pb_4ws_mem_read", pb_4ws_mem_read_ValueChanged);

            // Docked Right before the RichTextBox is added, so the text box fills the space left
            // of the bar.
            sc_4ws_mem = AddScrollBar(page, "sc_4ws_mem", sc_4ws_mem_ValueChanged);
            rtb_4ws_mem_dump = Named(new RichTextBox(), "rtb_4ws_mem_dump");
            page.Children.Add(rtb_4ws_mem_dump);
        }

        /// <summary>
        /// The only page without a status line. Its single StackPanel is the last child, so it
        /// fills the whole page despite its Top dock. It shows tb_build14 and a hyperlink whose
        /// visible text is the same address as its target.
        /// </summary>
        private void BuildInfoTab()
        {
            DockPanel page = CreateTab("tab_info", out tab_info);

            StackPanel body = DockAt(page, new StackPanel(), Dock.Top);
            // tb_build14 takes its text from the resource entry of the same name, like the build
            // texts on the other pages.
            tb_build14 = AddTextBlock(body, "tb_build14");

            // A Hyperlink is an inline element, so it needs a TextBlock to host it; this host is
            // not registered by name.
            TextBlock link = new TextBlock();
            hyp_url = Named(new Hyperlink(new Run("https://www.maker.example/")), "hyp_url");
            hyp_url.NavigateUri = new Uri("https://www.maker.example/");
            // In a plain Window a Hyperlink does not navigate on its own, so opening the address
            // depends on RequestNavigate_url.
            hyp_url.RequestNavigate += RequestNavigate_url;
            link.Inlines.Add(hyp_url);
            body.Children.Add(link);
        }

        /// <summary>
        /// Registers the element under the given name in the window's name scope and returns the
        /// same instance, so creation, registration and the field assignment happen in one
        /// expression. The class constraint admits both UIElements and content elements such as
        /// Hyperlink. RegisterName throws for a name that is already registered, so every name
        /// passed in must be unique across all tabs, not just within one.
        /// </summary>
        private T Named<T>(T element, string name) where T : class
        {
            RegisterName(name, element);
            return element;
        }

        /// <summary>
        /// Creates a named TabItem with its header taken from the resource string of the same name,
        /// gives it an empty DockPanel as content and appends it to TabControl, which must
        /// therefore already exist. The DockPanel is returned for the caller to fill, and the
        /// TabItem comes back through the out parameter for the caller's field.
        /// </summary>
        private DockPanel CreateTab(string tabName, out TabItem tab)
        {
            tab = Named(new TabItem(), tabName);
            // ResourceManager.GetString looks up the string for the current UI culture and returns
            // null when the key is absent, which leaves the header empty. Captions are read once
            // here, so a later culture change does not relabel them.
            tab.Header = Properties.Resources.ResourceManager.GetString(tabName);
            DockPanel page = new DockPanel();
            tab.Content = page;
            TabControl.Items.Add(tab);
            return page;
        }

        /// <summary>
        /// Docks a horizontal StackPanel at the bottom holding the status text followed by the
        /// build text. Every caller runs it right after CreateTab, so it is the page's first
        /// bottom-docked child and ends up lowest.
        /// </summary>
        private void AddStatusLine(DockPanel page, string statusName, out TextBlock status, string buildName, out TextBlock build)
        {
            StackPanel line = DockAt(page, new StackPanel { Orientation = Orientation.Horizontal }, Dock.Bottom);
            status = AddTextBlock(line, statusName);
            build = AddTextBlock(line, buildName);
        }

        /// <summary>
        /// Sets the attached Dock value and then adds the child; that value only takes effect
        /// because the parent is a DockPanel. Returning the child as its own type lets callers keep
        /// a typed reference, such as a StackPanel or WrapPanel.
        /// </summary>
        private static T DockAt<T>(DockPanel page, T child, Dock side) where T : UIElement
        {
            DockPanel.SetDock(child, side);
            page.Children.Add(child);
            return child;
        }

        /// <summary>
        /// Each call stacks one more WrapPanel below the rows already docked to the top of that
        /// page.
        /// </summary>
        private static WrapPanel AddLayoutRow(DockPanel page)
        {
            return DockAt(page, new WrapPanel(), Dock.Top);
        }

        /// <summary>
        /// Creates a named TextBlock whose text comes from the resource entry with the same name,
        /// so renaming the control needs a matching resource key.
        /// </summary>
        private TextBlock AddTextBlock(Panel parent, string name)
        {
            TextBlock block = Named(new TextBlock(), name);
            block.Text = Properties.Resources.ResourceManager.GetString(name);
            parent.Children.Add(block);
            return block;
        }

        /// <summary>
        /// Creates a named TextBox with no initial text and attaches inhibit_KeyDown to its KeyDown
        /// event. When a resource string exists under the box's name, an unnamed TextBlock carrying
        /// that string is added first so it appears just before the box; with no string, only the
        /// box is added.
        /// </summary>
        private TextBox AddValueBox(Panel parent, string name)
        {
            TextBox box = Named(new TextBox(), name);
            // The string is looked up twice, once for the null test and once for the caption text;
            // both lookups use the same key.
            if (Properties.Resources.ResourceManager.GetString(name) != null) parent.Children.Add(new TextBlock { Text = Properties.Resources.ResourceManager.GetString(name) });
            box.KeyDown += inhibit_KeyDown;
            parent.Children.Add(box);
            return box;
        }

        /// <summary>
        /// The button caption is the resource string of the same name; a missing entry gives null
        /// content, which shows an empty button. The click handler is attached before the button
        /// joins the tree.
        /// </summary>
        private Button AddButton(Panel parent, string name, RoutedEventHandler click)
        {
            Button button = Named(new Button(), name);
            button.Content = Properties.Resources.ResourceManager.GetString(name);
            button.Click += click;
            parent.Children.Add(button);
            return button;
        }

        /// <summary>
        /// Works like AddValueBox: an optional caption from resources comes before the control,
        /// then the combo box is added with the given SelectionChanged handler. No items are added
        /// here.
        /// </summary>
        private ComboBox AddComboBox(Panel parent, string name, SelectionChangedEventHandler selectionChanged)
        {
            ComboBox comboBox = Named(new ComboBox(), name);
            if (Properties.Resources.ResourceManager.GetString(name) != null) parent.Children.Add(new TextBlock { Text = Properties.Resources.ResourceManager.GetString(name) });
            comboBox.SelectionChanged += selectionChanged;
            parent.Children.Add(comboBox);
            return comboBox;
        }

        /// <summary>
        /// Adds a named ProgressBar with its ValueChanged handler but sets no range and no dock. In
        /// each progress strip it is the last child, so it fills the remaining width.
        /// </summary>
        private ProgressBar AddProgressBar(Panel parent, string name, RoutedPropertyChangedEventHandler<double> valueChanged)
        {
            ProgressBar progressBar = Named(new ProgressBar(), name);
            progressBar.ValueChanged += valueChanged;
            parent.Children.Add(progressBar);
            return progressBar;
        }

        /// <summary>
        /// Creates a named primitive ScrollBar, which is vertical by default, attaches its
        /// ValueChanged handler and docks it to the page's right edge. Its range and value are left
        /// at their defaults.
        /// </summary>
        private System.Windows.Controls.Primitives.ScrollBar AddScrollBar(DockPanel page, string name, RoutedPropertyChangedEventHandler<double> valueChanged)
        {
            System.Windows.Controls.Primitives.ScrollBar scrollBar = Named(new System.Windows.Controls.Primitives.ScrollBar(), name);
            scrollBar.ValueChanged += valueChanged;
            return DockAt(page, scrollBar, Dock.Right);
        }

        /// <summary>
        /// Places a named, empty TextBlock at the given row and column of the map table; its text
        /// is set elsewhere through the returned field.
        /// </summary>
        private TextBlock AddHeaderCell(Grid table, string name, int row, int column)
        {
            TextBlock cell = Named(new TextBlock(), name);
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, column);
            table.Children.Add(cell);
            return cell;
        }

        /// <summary>
        /// Builds the cell name from uppercase hex digits of both indices and shifts each index by
        /// one to clear the header row and column. For rpmIndex 0xA and loadIndex 0x3, the name is
        /// tb_mapA3 at row 11, column 4. Indices must stay within 0 to 15, because larger values
        /// produce two-digit hex and a row or column beyond the 17 defined.
        /// </summary>
        private TextBox AddMapCell(Grid table, int rpmIndex, int loadIndex)
        {
            TextBox cell = Named(new TextBox(), "tb_map" + rpmIndex.ToString("X") + loadIndex.ToString("X"));
            // The same KeyDown hook as the value boxes, attached to every map cell.
            cell.KeyDown += inhibit_KeyDown;
            Grid.SetRow(cell, rpmIndex + 1);
            Grid.SetColumn(cell, loadIndex + 1);
            table.Children.Add(cell);
            return cell;
        }
    }
}

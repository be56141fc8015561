/*
 * Reads a 16 by 16 byte table and its two 16-byte axis rows from one of two in-memory ECU images,
 * shows every byte in the window's text boxes, and redraws the table as a colored 3D surface. A
 * single method chooses a base address for the table kind three times: once for the row axis, once
 * for the load axis and once for the 256-byte body. Each block is copied into a local array before
 * it is used. Axis bytes are shown through getRPMStr and getLOADStr, and body bytes as two-digit
 * hex. Each body byte then becomes a height through a per-kind formula. The viewport is cut back
 * to its first child before 225 colored patches and two lights are added, so a second call
 * replaces the old surface instead of stacking on it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Media;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using FTD2XX_NET;
using System.Windows.Forms;
namespace SelectMonitor_for_Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Redraws the map view for the table kind in mapKind, reading from the image chosen by
        /// mapFile. The value 0 reads ecu_mem, and any other value reads temp_ecu_mem. If mapKind
        /// is not MAP_KIND_FUEL, MAP_KIND_TIMING_BASE or MAP_KIND_TIMING_ADVANCE, the method
        /// returns at the first switch before it touches any text box or the viewport, so the
        /// previous view stays on screen. Nothing is returned and every result goes into UI fields,
        /// so under WPF rules the call must run on the thread that owns the window.
        /// </summary>
        private void updateMapData(int mapKind, int mapFile)
        {
            //Ignition map
            //Boost map
            //Injection map
            int mapAddr=0x0000;
            // This is the first of three address switches. mapAddr is reused, and each switch
            // overwrites it. Here it gets the start of the 16-byte row axis: 0x8100 for fuel, and
            // 0x84D0 for both timing kinds. Because the timing kinds share this address, the base
            // and advance tables always show the same row axis.
            switch (mapKind)
            {
                case MAP_KIND_FUEL:
                    mapAddr = 0x8100;
                    break;
                case MAP_KIND_TIMING_BASE:
                    mapAddr = 0x84D0;
                    break;
                case MAP_KIND_TIMING_ADVANCE:
                    mapAddr = 0x84D0;
                    break;
                default:
                    return;
            }
            // Copies the 16 row-axis bytes from mapAddr through mapAddr+15 into a local array.
            // Later steps read this copy rather than the shared buffer. For fuel the copy covers
            // bytes 0x8100 through 0x810F, and for the timing kinds it covers 0x84D0 through
            // 0x84DF.
            byte[] rpm = new byte[16];
            for (int i = 0; i < rpm.Length; i++)
            {
                // mapFile is tested again for every byte. Only the value 0 selects ecu_mem; 1, 2
                // or a negative number all select temp_ecu_mem. A mapFile value therefore cannot
                // pick a third image.
                if (mapFile == 0)
                {
                    // Index i is added to the base address, so for fuel i = 0 reads 0x8100 and i =
                    // 15 reads 0x810F.
                    rpm[i] = ecu_mem[mapAddr + i];
                }
                else
                {
                    // This reads the same offsets from the second image, so comparing two calls
                    // that differ only in mapFile shows the same addresses from the two buffers.
                    rpm[i] = temp_ecu_mem[mapAddr + i];
                }
            }
            bool isMapRomValid = true;
            for (int i = 0; i < rpm.Length - 1; i++)
            {
                if (rpm[i] == 0 || !(rpm[i] < rpm[i + 1]))
                {
                    isMapRomValid = false;
                }
            }
            isMapRomValid = true;
            if (isMapRomValid)
            {
                // Each axis box is named by the hex position it shows: tb_rpm0 gets rpm[0],
                // tb_rpmA gets rpm[10] and tb_rpmF gets rpm[15]. The raw byte is passed to
                // getRPMStr, which supplies the text. If boxes are added or moved in the window's
                // layout, this name-to-index pairing has to stay in step with them.
                tb_rpm0.Text = getRPMStr(rpm[0x0]);
                tb_rpm1.Text = getRPMStr(rpm[0x1]);
                tb_rpm2.Text = getRPMStr(rpm[0x2]);
                tb_rpm3.Text = getRPMStr(rpm[0x3]);
                tb_rpm4.Text = getRPMStr(rpm[0x4]);
                tb_rpm5.Text = getRPMStr(rpm[0x5]);
                tb_rpm6.Text = getRPMStr(rpm[0x6]);
                tb_rpm7.Text = getRPMStr(rpm[0x7]);
                tb_rpm8.Text = getRPMStr(rpm[0x8]);
                tb_rpm9.Text = getRPMStr(rpm[0x9]);
                tb_rpmA.Text = getRPMStr(rpm[0xA]);
                tb_rpmB.Text = getRPMStr(rpm[0xB]);
                tb_rpmC.Text = getRPMStr(rpm[0xC]);
                tb_rpmD.Text = getRPMStr(rpm[0xD]);
                tb_rpmE.Text = getRPMStr(rpm[0xE]);
                tb_rpmF.Text = getRPMStr(rpm[0xF]);
            }
            else
            {
                tb_rpm0.Text = "-";
                tb_rpm1.Text = "-";
                tb_rpm2.Text = "-";
                tb_rpm3.Text = "-";
                tb_rpm4.Text = "-";
                tb_rpm5.Text = "-";
                tb_rpm6.Text = "-";
                tb_rpm7.Text = "-";
                tb_rpm8.Text = "-";
                tb_rpm9.Text = "-";
                tb_rpmA.Text = "-";
                tb_rpmB.Text = "-";
                tb_rpmC.Text = "-";
                tb_rpmD.Text = "-";
                tb_rpmE.Text = "-";
                tb_rpmF.Text = "-";
            }
            // The second switch picks the 16-byte load axis. For every kind it sits 0x10 after the
            // row axis: 0x8110 for fuel, and 0x84E0 for both timing kinds. As with the row axis,
            // the two timing tables therefore share one load axis.
            switch (mapKind)
            {
                case MAP_KIND_FUEL:
                    mapAddr = 0x8110;
                    break;
                case MAP_KIND_TIMING_BASE:
                    mapAddr = 0x84E0;
                    break;
                case MAP_KIND_TIMING_ADVANCE:
                    mapAddr = 0x84E0;
                    break;
                default:
                    return;
            }

            // This is the same copy as for the row axis. It reads mapAddr through mapAddr+15 from
            // the buffer that mapFile selects, so the timing kinds read 0x84E0 through 0x84EF and
            // fuel reads 0x8110 through 0x811F.
            byte[] load = new byte[16];
            for (int i = 0; i < load.Length; i++)
            {
                if (mapFile == 0)
                {
                    load[i] = ecu_mem[mapAddr + i];
                }
                else
                {
                    load[i] = temp_ecu_mem[mapAddr + i];
                }
            }
            bool isLoadRomValid = true;
            for (int i = 0; i < load.Length - 1; i++)
            {
                if (load[i] == 0 || !(load[i] < load[i + 1]))
                {
                    isLoadRomValid = false;
                }
            }
            isLoadRomValid = true;
            if (isLoadRomValid)
            {
                // tb_load0 through tb_loadF use the same hex naming as the row boxes. Each one is
                // filled by getLOADStr from the load byte at the matching position, so tb_loadC
                // shows load[12].
                tb_load0.Text = getLOADStr(load[0x0]);
                tb_load1.Text = getLOADStr(load[0x1]);
                tb_load2.Text = getLOADStr(load[0x2]);
                tb_load3.Text = getLOADStr(load[0x3]);
                tb_load4.Text = getLOADStr(load[0x4]);
                tb_load5.Text = getLOADStr(load[0x5]);
                tb_load6.Text = getLOADStr(load[0x6]);
                tb_load7.Text = getLOADStr(load[0x7]);
                tb_load8.Text = getLOADStr(load[0x8]);
                tb_load9.Text = getLOADStr(load[0x9]);
                tb_loadA.Text = getLOADStr(load[0xA]);
                tb_loadB.Text = getLOADStr(load[0xB]);
                tb_loadC.Text = getLOADStr(load[0xC]);
                tb_loadD.Text = getLOADStr(load[0xD]);
                tb_loadE.Text = getLOADStr(load[0xE]);
                tb_loadF.Text = getLOADStr(load[0xF]);
            }
            else
            {

                tb_load0.Text = "-";
                tb_load1.Text = "-";
                tb_load2.Text = "-";
                tb_load3.Text = "-";
                tb_load4.Text = "-";
                tb_load5.Text = "-";
                tb_load6.Text = "-";
                tb_load7.Text = "-";
                tb_load8.Text = "-";
                tb_load9.Text = "-";
                tb_loadA.Text = "-";
                tb_loadB.Text = "-";
                tb_loadC.Text = "-";
                tb_loadD.Text = "-";
                tb_loadE.Text = "-";
                tb_loadF.Text = "-";
            }
            // The third switch picks where the 256-byte body starts. Fuel continues right after
            // its load axis at 0x8120, so the fuel axes and body form one run from 0x8100 to
            // 0x821F. Timing base starts at 0x8500, which leaves the 16 bytes 0x84F0 through
            // 0x84FF unread. Timing advance starts at 0x8E20, yet it still uses the axes read from
            // 0x84D0 and 0x84E0.
            switch (mapKind)
            {
                case MAP_KIND_FUEL:
                    mapAddr = 0x8120;
                    break;
                case MAP_KIND_TIMING_BASE:
                    mapAddr = 0x8500;
                    break;
                case MAP_KIND_TIMING_ADVANCE:
                    mapAddr = 0x8E20;
                    break;
                default:
                    return;
            }
            // Body bytes are stored row by row, 16 per row, so cell [i, j] is read from mapAddr +
            // i*16 + j. For example, fuel cell [2, 3] comes from 0x8120 + 0x23 = 0x8143. Every
            // value comes from a single byte, so each entry stays in the range 0 to 255.
            int[,] maparray = new int[16, 16];
            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 16; j++)
                {
                    if (mapFile == 0)
                    {
                        // The highest offset read is mapAddr + 0xFF. For the advance table that is
                        // 0x8E20 + 0xFF = 0x8F1F, so the selected buffer must hold at least 0x8F20
                        // entries for this loop to finish.
                        maparray[i, j] = ecu_mem[mapAddr + i * 16 + j];
                    }
                    else
                    {
                        // This uses the same row-by-row offsets from the second image, so each
                        // cell's address depends only on mapKind, never on mapFile.
                        maparray[i, j] = temp_ecu_mem[mapAddr + i * 16 + j];
                    }
                }
            }

            if (isMapRomValid && isLoadRomValid)
            {
                // Each cell box is named tb_map followed by the row digit and then the column
                // digit in hex. tb_map00 shows maparray[0, 0], and tb_map2F shows row 2, column
                // 15. The format {0:X2} prints the value as two uppercase hex digits with a
                // leading zero where needed, so 10 becomes "0A" and 255 becomes "FF".
                tb_map00.Text        = string.Format("{0:X2}", maparray[0x0, 0x0]);
                tb_map01.Text        = string.Format("{0:X2}", maparray[0x0, 0x1]);
                tb_map02.Text        = string.Format("{0:X2}", maparray[0x0, 0x2]);
                tb_map03.Text        = string.Format("{0:X2}", maparray[0x0, 0x3]);
                tb_map04.Text        = string.Format("{0:X2}", maparray[0x0, 0x4]);
                tb_map05.Text        = string.Format("{0:X2}", maparray[0x0, 0x5]);
                tb_map06.Text        = string.Format("{0:X2}", maparray[0x0, 0x6]);
                tb_map07.Text        = string.Format("{0:X2}", maparray[0x0, 0x7]);
                tb_map08.Text        = string.Format("{0:X2}", maparray[0x0, 0x8]);
                tb_map09.Text        = string.Format("{0:X2}", maparray[0x0, 0x9]);
                tb_map0A.Text        = string.Format("{0:X2}", maparray[0x0, 0xA]);
                tb_map0B.Text        = string.Format("{0:X2}", maparray[0x0, 0xB]);
                tb_map0C.Text        = string.Format("{0:X2}", maparray[0x0, 0xC]);
                tb_map0D.Text        = string.Format("{0:X2}", maparray[0x0, 0xD]);
                tb_map0E.Text        = string.Format("{0:X2}", maparray[0x0, 0xE]);
                tb_map0F.Text        = string.Format("{0:X2}", maparray[0x0, 0xF]);
                // Row 1 begins here. Each block of 16 assignments is one row, columns 0x0 to 0xF,
                // in the same order as the body bytes sit in memory. Row 1 therefore shows offsets
                // 0x10 through 0x1F from the body start.
                tb_map10.Text        = string.Format("{0:X2}", maparray[0x1, 0x0]);
                tb_map11.Text        = string.Format("{0:X2}", maparray[0x1, 0x1]);
                tb_map12.Text        = string.Format("{0:X2}", maparray[0x1, 0x2]);
                tb_map13.Text        = string.Format("{0:X2}", maparray[0x1, 0x3]);
                tb_map14.Text        = string.Format("{0:X2}", maparray[0x1, 0x4]);
                tb_map15.Text        = string.Format("{0:X2}", maparray[0x1, 0x5]);
                tb_map16.Text        = string.Format("{0:X2}", maparray[0x1, 0x6]);
                tb_map17.Text        = string.Format("{0:X2}", maparray[0x1, 0x7]);
                tb_map18.Text        = string.Format("{0:X2}", maparray[0x1, 0x8]);
                tb_map19.Text        = string.Format("{0:X2}", maparray[0x1, 0x9]);
                tb_map1A.Text        = string.Format("{0:X2}", maparray[0x1, 0xA]);
                tb_map1B.Text        = string.Format("{0:X2}", maparray[0x1, 0xB]);
                tb_map1C.Text        = string.Format("{0:X2}", maparray[0x1, 0xC]);
                tb_map1D.Text        = string.Format("{0:X2}", maparray[0x1, 0xD]);
                tb_map1E.Text        = string.Format("{0:X2}", maparray[0x1, 0xE]);
                tb_map1F.Text        = string.Format("{0:X2}", maparray[0x1, 0xF]);
                tb_map20.Text        = string.Format("{0:X2}", maparray[0x2, 0x0]);
                tb_map21.Text        = string.Format("{0:X2}", maparray[0x2, 0x1]);
                tb_map22.Text        = string.Format("{0:X2}", maparray[0x2, 0x2]);
                tb_map23.Text        = string.Format("{0:X2}", maparray[0x2, 0x3]);
                tb_map24.Text        = string.Format("{0:X2}", maparray[0x2, 0x4]);
                tb_map25.Text        = string.Format("{0:X2}", maparray[0x2, 0x5]);
                tb_map26.Text        = string.Format("{0:X2}", maparray[0x2, 0x6]);
                tb_map27.Text        = string.Format("{0:X2}", maparray[0x2, 0x7]);
                tb_map28.Text        = string.Format("{0:X2}", maparray[0x2, 0x8]);
                tb_map29.Text        = string.Format("{0:X2}", maparray[0x2, 0x9]);
                tb_map2A.Text        = string.Format("{0:X2}", maparray[0x2, 0xA]);
                tb_map2B.Text        = string.Format("{0:X2}", maparray[0x2, 0xB]);
                tb_map2C.Text        = string.Format("{0:X2}", maparray[0x2, 0xC]);
                tb_map2D.Text        = string.Format("{0:X2}", maparray[0x2, 0xD]);
                tb_map2E.Text        = string.Format("{0:X2}", maparray[0x2, 0xE]);
                tb_map2F.Text        = string.Format("{0:X2}", maparray[0x2, 0xF]);
                tb_map30.Text        = string.Format("{0:X2}", maparray[0x3, 0x0]);
                tb_map31.Text        = string.Format("{0:X2}", maparray[0x3, 0x1]);
                tb_map32.Text        = string.Format("{0:X2}", maparray[0x3, 0x2]);
                tb_map33.Text        = string.Format("{0:X2}", maparray[0x3, 0x3]);
                tb_map34.Text        = string.Format("{0:X2}", maparray[0x3, 0x4]);
                tb_map35.Text        = string.Format("{0:X2}", maparray[0x3, 0x5]);
                tb_map36.Text        = string.Format("{0:X2}", maparray[0x3, 0x6]);
                tb_map37.Text        = string.Format("{0:X2}", maparray[0x3, 0x7]);
                tb_map38.Text        = string.Format("{0:X2}", maparray[0x3, 0x8]);
                tb_map39.Text        = string.Format("{0:X2}", maparray[0x3, 0x9]);
                tb_map3A.Text        = string.Format("{0:X2}", maparray[0x3, 0xA]);
                tb_map3B.Text        = string.Format("{0:X2}", maparray[0x3, 0xB]);
                tb_map3C.Text        = string.Format("{0:X2}", maparray[0x3, 0xC]);
                tb_map3D.Text        = string.Format("{0:X2}", maparray[0x3, 0xD]);
                tb_map3E.Text        = string.Format("{0:X2}", maparray[0x3, 0xE]);
                tb_map3F.Text        = string.Format("{0:X2}", maparray[0x3, 0xF]);
                tb_map40.Text        = string.Format("{0:X2}", maparray[0x4, 0x0]);
                tb_map41.Text        = string.Format("{0:X2}", maparray[0x4, 0x1]);
                tb_map42.Text        = string.Format("{0:X2}", maparray[0x4, 0x2]);
                tb_map43.Text        = string.Format("{0:X2}", maparray[0x4, 0x3]);
                tb_map44.Text        = string.Format("{0:X2}", maparray[0x4, 0x4]);
                tb_map45.Text        = string.Format("{0:X2}", maparray[0x4, 0x5]);
                tb_map46.Text        = string.Format("{0:X2}", maparray[0x4, 0x6]);
                tb_map47.Text        = string.Format("{0:X2}", maparray[0x4, 0x7]);
                tb_map48.Text        = string.Format("{0:X2}", maparray[0x4, 0x8]);
                tb_map49.Text        = string.Format("{0:X2}", maparray[0x4, 0x9]);
                tb_map4A.Text        = string.Format("{0:X2}", maparray[0x4, 0xA]);
                tb_map4B.Text        = string.Format("{0:X2}", maparray[0x4, 0xB]);
                tb_map4C.Text        = string.Format("{0:X2}", maparray[0x4, 0xC]);
                tb_map4D.Text        = string.Format("{0:X2}", maparray[0x4, 0xD]);
                tb_map4E.Text        = string.Format("{0:X2}", maparray[0x4, 0xE]);
                tb_map4F.Text        = string.Format("{0:X2}", maparray[0x4, 0xF]);
                tb_map50.Text        = string.Format("{0:X2}", maparray[0x5, 0x0]);
                tb_map51.Text        = string.Format("{0:X2}", maparray[0x5, 0x1]);
                tb_map52.Text        = string.Format("{0:X2}", maparray[0x5, 0x2]);
                tb_map53.Text        = string.Format("{0:X2}", maparray[0x5, 0x3]);
                tb_map54.Text        = string.Format("{0:X2}", maparray[0x5, 0x4]);
                tb_map55.Text        = string.Format("{0:X2}", maparray[0x5, 0x5]);
                tb_map56.Text        = string.Format("{0:X2}", maparray[0x5, 0x6]);
                tb_map57.Text        = string.Format("{0:X2}", maparray[0x5, 0x7]);
                tb_map58.Text        = string.Format("{0:X2}", maparray[0x5, 0x8]);
                tb_map59.Text        = string.Format("{0:X2}", maparray[0x5, 0x9]);
                tb_map5A.Text        = string.Format("{0:X2}", maparray[0x5, 0xA]);
                tb_map5B.Text        = string.Format("{0:X2}", maparray[0x5, 0xB]);
                tb_map5C.Text        = string.Format("{0:X2}", maparray[0x5, 0xC]);
                tb_map5D.Text        = string.Format("{0:X2}", maparray[0x5, 0xD]);
                tb_map5E.Text        = string.Format("{0:X2}", maparray[0x5, 0xE]);
                tb_map5F.Text        = string.Format("{0:X2}", maparray[0x5, 0xF]);
                tb_map60.Text        = string.Format("{0:X2}", maparray[0x6, 0x0]);
                tb_map61.Text        = string.Format("{0:X2}", maparray[0x6, 0x1]);
                tb_map62.Text        = string.Format("{0:X2}", maparray[0x6, 0x2]);
                tb_map63.Text        = string.Format("{0:X2}", maparray[0x6, 0x3]);
                tb_map64.Text        = string.Format("{0:X2}", maparray[0x6, 0x4]);
                tb_map65.Text        = string.Format("{0:X2}", maparray[0x6, 0x5]);
                tb_map66.Text        = string.Format("{0:X2}", maparray[0x6, 0x6]);
                tb_map67.Text        = string.Format("{0:X2}", maparray[0x6, 0x7]);
                tb_map68.Text        = string.Format("{0:X2}", maparray[0x6, 0x8]);
                tb_map69.Text        = string.Format("{0:X2}", maparray[0x6, 0x9]);
                tb_map6A.Text        = string.Format("{0:X2}", maparray[0x6, 0xA]);
                tb_map6B.Text        = string.Format("{0:X2}", maparray[0x6, 0xB]);
                tb_map6C.Text        = string.Format("{0:X2}", maparray[0x6, 0xC]);
                tb_map6D.Text        = string.Format("{0:X2}", maparray[0x6, 0xD]);
                tb_map6E.Text        = string.Format("{0:X2}", maparray[0x6, 0xE]);
                tb_map6F.Text        = string.Format("{0:X2}", maparray[0x6, 0xF]);
                tb_map70.Text        = string.Format("{0:X2}", maparray[0x7, 0x0]);
                tb_map71.Text        = string.Format("{0:X2}", maparray[0x7, 0x1]);
                tb_map72.Text        = string.Format("{0:X2}", maparray[0x7, 0x2]);
                tb_map73.Text        = string.Format("{0:X2}", maparray[0x7, 0x3]);
                tb_map74.Text        = string.Format("{0:X2}", maparray[0x7, 0x4]);
                tb_map75.Text        = string.Format("{0:X2}", maparray[0x7, 0x5]);
                tb_map76.Text        = string.Format("{0:X2}", maparray[0x7, 0x6]);
                tb_map77.Text        = string.Format("{0:X2}", maparray[0x7, 0x7]);
                tb_map78.Text        = string.Format("{0:X2}", maparray[0x7, 0x8]);
                tb_map79.Text        = string.Format("{0:X2}", maparray[0x7, 0x9]);
                tb_map7A.Text        = string.Format("{0:X2}", maparray[0x7, 0xA]);
                tb_map7B.Text        = string.Format("{0:X2}", maparray[0x7, 0xB]);
                tb_map7C.Text        = string.Format("{0:X2}", maparray[0x7, 0xC]);
                tb_map7D.Text        = string.Format("{0:X2}", maparray[0x7, 0xD]);
                tb_map7E.Text        = string.Format("{0:X2}", maparray[0x7, 0xE]);
                tb_map7F.Text        = string.Format("{0:X2}", maparray[0x7, 0xF]);
                tb_map80.Text        = string.Format("{0:X2}", maparray[0x8, 0x0]);
                tb_map81.Text        = string.Format("{0:X2}", maparray[0x8, 0x1]);
                tb_map82.Text        = string.Format("{0:X2}", maparray[0x8, 0x2]);
                tb_map83.Text        = string.Format("{0:X2}", maparray[0x8, 0x3]);
                tb_map84.Text        = string.Format("{0:X2}", maparray[0x8, 0x4]);
                tb_map85.Text        = string.Format("{0:X2}", maparray[0x8, 0x5]);
                tb_map86.Text        = string.Format("{0:X2}", maparray[0x8, 0x6]);
                tb_map87.Text        = string.Format("{0:X2}", maparray[0x8, 0x7]);
                tb_map88.Text        = string.Format("{0:X2}", maparray[0x8, 0x8]);
                tb_map89.Text        = string.Format("{0:X2}", maparray[0x8, 0x9]);
                tb_map8A.Text        = string.Format("{0:X2}", maparray[0x8, 0xA]);
                tb_map8B.Text        = string.Format("{0:X2}", maparray[0x8, 0xB]);
                tb_map8C.Text        = string.Format("{0:X2}", maparray[0x8, 0xC]);
                tb_map8D.Text        = string.Format("{0:X2}", maparray[0x8, 0xD]);
                tb_map8E.Text        = string.Format("{0:X2}", maparray[0x8, 0xE]);
                tb_map8F.Text        = string.Format("{0:X2}", maparray[0x8, 0xF]);
                tb_map90.Text        = string.Format("{0:X2}", maparray[0x9, 0x0]);
                tb_map91.Text        = string.Format("{0:X2}", maparray[0x9, 0x1]);
                tb_map92.Text        = string.Format("{0:X2}", maparray[0x9, 0x2]);
                tb_map93.Text        = string.Format("{0:X2}", maparray[0x9, 0x3]);
                tb_map94.Text        = string.Format("{0:X2}", maparray[0x9, 0x4]);
                tb_map95.Text        = string.Format("{0:X2}", maparray[0x9, 0x5]);
                tb_map96.Text        = string.Format("{0:X2}", maparray[0x9, 0x6]);
                tb_map97.Text        = string.Format("{0:X2}", maparray[0x9, 0x7]);
                tb_map98.Text        = string.Format("{0:X2}", maparray[0x9, 0x8]);
                tb_map99.Text        = string.Format("{0:X2}", maparray[0x9, 0x9]);
                tb_map9A.Text        = string.Format("{0:X2}", maparray[0x9, 0xA]);
                tb_map9B.Text        = string.Format("{0:X2}", maparray[0x9, 0xB]);
                tb_map9C.Text        = string.Format("{0:X2}", maparray[0x9, 0xC]);
                tb_map9D.Text        = string.Format("{0:X2}", maparray[0x9, 0xD]);
                tb_map9E.Text        = string.Format("{0:X2}", maparray[0x9, 0xE]);
                tb_map9F.Text        = string.Format("{0:X2}", maparray[0x9, 0xF]);
                tb_mapA0.Text        = string.Format("{0:X2}", maparray[0xA, 0x0]);
                tb_mapA1.Text        = string.Format("{0:X2}", maparray[0xA, 0x1]);
                tb_mapA2.Text        = string.Format("{0:X2}", maparray[0xA, 0x2]);
                tb_mapA3.Text        = string.Format("{0:X2}", maparray[0xA, 0x3]);
                tb_mapA4.Text        = string.Format("{0:X2}", maparray[0xA, 0x4]);
                tb_mapA5.Text        = string.Format("{0:X2}", maparray[0xA, 0x5]);
                tb_mapA6.Text        = string.Format("{0:X2}", maparray[0xA, 0x6]);
                tb_mapA7.Text        = string.Format("{0:X2}", maparray[0xA, 0x7]);
                tb_mapA8.Text        = string.Format("{0:X2}", maparray[0xA, 0x8]);
                tb_mapA9.Text        = string.Format("{0:X2}", maparray[0xA, 0x9]);
                tb_mapAA.Text        = string.Format("{0:X2}", maparray[0xA, 0xA]);
                tb_mapAB.Text        = string.Format("{0:X2}", maparray[0xA, 0xB]);
                tb_mapAC.Text        = string.Format("{0:X2}", maparray[0xA, 0xC]);
                tb_mapAD.Text        = string.Format("{0:X2}", maparray[0xA, 0xD]);
                tb_mapAE.Text        = string.Format("{0:X2}", maparray[0xA, 0xE]);
                tb_mapAF.Text        = string.Format("{0:X2}", maparray[0xA, 0xF]);
                tb_mapB0.Text        = string.Format("{0:X2}", maparray[0xB, 0x0]);
                tb_mapB1.Text        = string.Format("{0:X2}", maparray[0xB, 0x1]);
                tb_mapB2.Text        = string.Format("{0:X2}", maparray[0xB, 0x2]);
                tb_mapB3.Text        = string.Format("{0:X2}", maparray[0xB, 0x3]);
                tb_mapB4.Text        = string.Format("{0:X2}", maparray[0xB, 0x4]);
                tb_mapB5.Text        = string.Format("{0:X2}", maparray[0xB, 0x5]);
                tb_mapB6.Text        = string.Format("{0:X2}", maparray[0xB, 0x6]);
                tb_mapB7.Text        = string.Format("{0:X2}", maparray[0xB, 0x7]);
                tb_mapB8.Text        = string.Format("{0:X2}", maparray[0xB, 0x8]);
                tb_mapB9.Text        = string.Format("{0:X2}", maparray[0xB, 0x9]);
                tb_mapBA.Text        = string.Format("{0:X2}", maparray[0xB, 0xA]);
                tb_mapBB.Text        = string.Format("{0:X2}", maparray[0xB, 0xB]);
                tb_mapBC.Text        = string.Format("{0:X2}", maparray[0xB, 0xC]);
                tb_mapBD.Text        = string.Format("{0:X2}", maparray[0xB, 0xD]);
                tb_mapBE.Text        = string.Format("{0:X2}", maparray[0xB, 0xE]);
                tb_mapBF.Text        = string.Format("{0:X2}", maparray[0xB, 0xF]);
                tb_mapC0.Text        = string.Format("{0:X2}", maparray[0xC, 0x0]);
                tb_mapC1.Text        = string.Format("{0:X2}", maparray[0xC, 0x1]);
                tb_mapC2.Text        = string.Format("{0:X2}", maparray[0xC, 0x2]);
                tb_mapC3.Text        = string.Format("{0:X2}", maparray[0xC, 0x3]);
                tb_mapC4.Text        = string.Format("{0:X2}", maparray[0xC, 0x4]);
                tb_mapC5.Text        = string.Format("{0:X2}", maparray[0xC, 0x5]);
                tb_mapC6.Text        = string.Format("{0:X2}", maparray[0xC, 0x6]);
                tb_mapC7.Text        = string.Format("{0:X2}", maparray[0xC, 0x7]);
                tb_mapC8.Text        = string.Format("{0:X2}", maparray[0xC, 0x8]);
                tb_mapC9.Text        = string.Format("{0:X2}", maparray[0xC, 0x9]);
                tb_mapCA.Text        = string.Format("{0:X2}", maparray[0xC, 0xA]);
                tb_mapCB.Text        = string.Format("{0:X2}", maparray[0xC, 0xB]);
                tb_mapCC.Text        = string.Format("{0:X2}", maparray[0xC, 0xC]);
                tb_mapCD.Text        = string.Format("{0:X2}", maparray[0xC, 0xD]);
                tb_mapCE.Text        = string.Format("{0:X2}", maparray[0xC, 0xE]);
                tb_mapCF.Text        = string.Format("{0:X2}", maparray[0xC, 0xF]);
                tb_mapD0.Text        = string.Format("{0:X2}", maparray[0xD, 0x0]);
                tb_mapD1.Text        = string.Format("{0:X2}", maparray[0xD, 0x1]);
                tb_mapD2.Text        = string.Format("{0:X2}", maparray[0xD, 0x2]);
                tb_mapD3.Text        = string.Format("{0:X2}", maparray[0xD, 0x3]);
                tb_mapD4.Text        = string.Format("{0:X2}", maparray[0xD, 0x4]);
                tb_mapD5.Text        = string.Format("{0:X2}", maparray[0xD, 0x5]);
                tb_mapD6.Text        = string.Format("{0:X2}", maparray[0xD, 0x6]);
                tb_mapD7.Text        = string.Format("{0:X2}", maparray[0xD, 0x7]);
                tb_mapD8.Text        = string.Format("{0:X2}", maparray[0xD, 0x8]);
                tb_mapD9.Text        = string.Format("{0:X2}", maparray[0xD, 0x9]);
                tb_mapDA.Text        = string.Format("{0:X2}", maparray[0xD, 0xA]);
                tb_mapDB.Text        = string.Format("{0:X2}", maparray[0xD, 0xB]);
                tb_mapDC.Text        = string.Format("{0:X2}", maparray[0xD, 0xC]);
                tb_mapDD.Text        = string.Format("{0:X2}", maparray[0xD, 0xD]);
                tb_mapDE.Text        = string.Format("{0:X2}", maparray[0xD, 0xE]);
                tb_mapDF.Text        = string.Format("{0:X2}", maparray[0xD, 0xF]);
                tb_mapE0.Text        = string.Format("{0:X2}", maparray[0xE, 0x0]);
                tb_mapE1.Text        = string.Format("{0:X2}", maparray[0xE, 0x1]);
                tb_mapE2.Text        = string.Format("{0:X2}", maparray[0xE, 0x2]);
                tb_mapE3.Text        = string.Format("{0:X2}", maparray[0xE, 0x3]);
                tb_mapE4.Text        = string.Format("{0:X2}", maparray[0xE, 0x4]);
                tb_mapE5.Text        = string.Format("{0:X2}", maparray[0xE, 0x5]);
                tb_mapE6.Text        = string.Format("{0:X2}", maparray[0xE, 0x6]);
                tb_mapE7.Text        = string.Format("{0:X2}", maparray[0xE, 0x7]);
                tb_mapE8.Text        = string.Format("{0:X2}", maparray[0xE, 0x8]);
                tb_mapE9.Text        = string.Format("{0:X2}", maparray[0xE, 0x9]);
                tb_mapEA.Text        = string.Format("{0:X2}", maparray[0xE, 0xA]);
                tb_mapEB.Text        = string.Format("{0:X2}", maparray[0xE, 0xB]);
                tb_mapEC.Text        = string.Format("{0:X2}", maparray[0xE, 0xC]);
                tb_mapED.Text        = string.Format("{0:X2}", maparray[0xE, 0xD]);
                tb_mapEE.Text        = string.Format("{0:X2}", maparray[0xE, 0xE]);
                tb_mapEF.Text        = string.Format("{0:X2}", maparray[0xE, 0xF]);
                // Row 0xF is the last row. Its final box, tb_mapFF, shows the byte at mapAddr +
                // 0xFF, the last of the 256 bytes read.
                tb_mapF0.Text        = string.Format("{0:X2}", maparray[0xF, 0x0]);
                tb_mapF1.Text        = string.Format("{0:X2}", maparray[0xF, 0x1]);
                tb_mapF2.Text        = string.Format("{0:X2}", maparray[0xF, 0x2]);
                tb_mapF3.Text        = string.Format("{0:X2}", maparray[0xF, 0x3]);
                tb_mapF4.Text        = string.Format("{0:X2}", maparray[0xF, 0x4]);
                tb_mapF5.Text        = string.Format("{0:X2}", maparray[0xF, 0x5]);
                tb_mapF6.Text        = string.Format("{0:X2}", maparray[0xF, 0x6]);
                tb_mapF7.Text        = string.Format("{0:X2}", maparray[0xF, 0x7]);
                tb_mapF8.Text        = string.Format("{0:X2}", maparray[0xF, 0x8]);
                tb_mapF9.Text        = string.Format("{0:X2}", maparray[0xF, 0x9]);
                tb_mapFA.Text        = string.Format("{0:X2}", maparray[0xF, 0xA]);
                tb_mapFB.Text        = string.Format("{0:X2}", maparray[0xF, 0xB]);
                tb_mapFC.Text        = string.Format("{0:X2}", maparray[0xF, 0xC]);
                tb_mapFD.Text        = string.Format("{0:X2}", maparray[0xF, 0xD]);
                tb_mapFE.Text        = string.Format("{0:X2}", maparray[0xF, 0xE]);
                tb_mapFF.Text        = string.Format("{0:X2}", maparray[0xF, 0xF]);
            }
            else
            {
                tb_map00.Text        = "";
                tb_map01.Text        = "";
                tb_map02.Text        = "";
                tb_map03.Text        = "";
                tb_map04.Text        = "";
                tb_map05.Text        = "";
                tb_map06.Text        = "";
                tb_map07.Text        = "";
                tb_map08.Text        = "";
                tb_map09.Text        = "";
                tb_map0A.Text        = "";
                tb_map0B.Text        = "";
                tb_map0C.Text        = "";
                tb_map0D.Text        = "";
                tb_map0E.Text        = "";
                tb_map0F.Text        = "";
                tb_map10.Text        = "";
                tb_map11.Text        = "";
                tb_map12.Text        = "";
                tb_map13.Text        = "";
                tb_map14.Text        = "";
                tb_map15.Text        = "";
                tb_map16.Text        = "";
                tb_map17.Text        = "";
                tb_map18.Text        = "";
                tb_map19.Text        = "";
                tb_map1A.Text        = "";
                tb_map1B.Text        = "";
                tb_map1C.Text        = "";
                tb_map1D.Text        = "";
                tb_map1E.Text        = "";
                tb_map1F.Text        = "";
                tb_map20.Text        = "";
                tb_map21.Text        = "";
                tb_map22.Text        = "";
                tb_map23.Text        = "";
                tb_map24.Text        = "";
                tb_map25.Text        = "";
                tb_map26.Text        = "";
                tb_map27.Text        = "";
                tb_map28.Text        = "";
                tb_map29.Text        = "";
                tb_map2A.Text        = "";
                tb_map2B.Text        = "";
                tb_map2C.Text        = "";
                tb_map2D.Text        = "";
                tb_map2E.Text        = "";
                tb_map2F.Text        = "";
                tb_map30.Text        = "";
                tb_map31.Text        = "";
                tb_map32.Text        = "";
                tb_map33.Text        = "";
                tb_map34.Text        = "";
                tb_map35.Text        = "";
                tb_map36.Text        = "";
                tb_map37.Text        = "";
                tb_map38.Text        = "";
                tb_map39.Text        = "";
                tb_map3A.Text        = "";
                tb_map3B.Text        = "";
                tb_map3C.Text        = "";
                tb_map3D.Text        = "";
                tb_map3E.Text        = "";
                tb_map3F.Text        = "";
                tb_map40.Text        = "";
                tb_map41.Text        = "";
                tb_map42.Text        = "";
                tb_map43.Text        = "";
                tb_map44.Text        = "";
                tb_map45.Text        = "";
                tb_map46.Text        = "";
                tb_map47.Text        = "";
                tb_map48.Text        = "";
                tb_map49.Text        = "";
                tb_map4A.Text        = "";
                tb_map4B.Text        = "";
                tb_map4C.Text        = "";
                tb_map4D.Text        = "";
                tb_map4E.Text        = "";
                tb_map4F.Text        = "";
                tb_map50.Text        = "";
                tb_map51.Text        = "";
                tb_map52.Text        = "";
                tb_map53.Text        = "";
                tb_map54.Text        = "";
                tb_map55.Text        = "";
                tb_map56.Text        = "";
                tb_map57.Text        = "";
                tb_map58.Text        = "";
                tb_map59.Text        = "";
                tb_map5A.Text        = "";
                tb_map5B.Text        = "";
                tb_map5C.Text        = "";
                tb_map5D.Text        = "";
                tb_map5E.Text        = "";
                tb_map5F.Text        = "";
                tb_map60.Text        = "";
                tb_map61.Text        = "";
                tb_map62.Text        = "";
                tb_map63.Text        = "";
                tb_map64.Text        = "";
                tb_map65.Text        = "";
                tb_map66.Text        = "";
                tb_map67.Text        = "";
                tb_map68.Text        = "";
                tb_map69.Text        = "";
                tb_map6A.Text        = "";
                tb_map6B.Text        = "";
                tb_map6C.Text        = "";
                tb_map6D.Text        = "";
                tb_map6E.Text        = "";
                tb_map6F.Text        = "";
                tb_map70.Text        = "";
                tb_map71.Text        = "";
                tb_map72.Text        = "";
                tb_map73.Text        = "";
                tb_map74.Text        = "";
                tb_map75.Text        = "";
                tb_map76.Text        = "";
                tb_map77.Text        = "";
                tb_map78.Text        = "";
                tb_map79.Text        = "";
                tb_map7A.Text        = "";
                tb_map7B.Text        = "";
                tb_map7C.Text        = "";
                tb_map7D.Text        = "";
                tb_map7E.Text        = "";
                tb_map7F.Text        = "";
                tb_map80.Text        = "";
                tb_map81.Text        = "";
                tb_map82.Text        = "";
                tb_map83.Text        = "";
                tb_map84.Text        = "";
                tb_map85.Text        = "";
                tb_map86.Text        = "";
                tb_map87.Text        = "";
                tb_map88.Text        = "";
                tb_map89.Text        = "";
                tb_map8A.Text        = "";
                tb_map8B.Text        = "";
                tb_map8C.Text        = "";
                tb_map8D.Text        = "";
                tb_map8E.Text        = "";
                tb_map8F.Text        = "";
                tb_map90.Text        = "";
                tb_map91.Text        = "";
                tb_map92.Text        = "";
                tb_map93.Text        = "";
                tb_map94.Text        = "";
                tb_map95.Text        = "";
                tb_map96.Text        = "";
                tb_map97.Text        = "";
                tb_map98.Text        = "";
                tb_map99.Text        = "";
                tb_map9A.Text        = "";
                tb_map9B.Text        = "";
                tb_map9C.Text        = "";
                tb_map9D.Text        = "";
                tb_map9E.Text        = "";
                tb_map9F.Text        = "";
                tb_mapA0.Text        = "";
                tb_mapA1.Text        = "";
                tb_mapA2.Text        = "";
                tb_mapA3.Text        = "";
                tb_mapA4.Text        = "";
                tb_mapA5.Text        = "";
                tb_mapA6.Text        = "";
                tb_mapA7.Text        = "";
                tb_mapA8.Text        = "";
                tb_mapA9.Text        = "";
                tb_mapAA.Text        = "";
                tb_mapAB.Text        = "";
                tb_mapAC.Text        = "";
                tb_mapAD.Text        = "";
                tb_mapAE.Text        = "";
                tb_mapAF.Text        = "";
                tb_mapB0.Text        = "";
                tb_mapB1.Text        = "";
                tb_mapB2.Text        = "";
                tb_mapB3.Text        = "";
                tb_mapB4.Text        = "";
                tb_mapB5.Text        = "";
                tb_mapB6.Text        = "";
                tb_mapB7.Text        = "";
                tb_mapB8.Text        = "";
                tb_mapB9.Text        = "";
                tb_mapBA.Text        = "";
                tb_mapBB.Text        = "";
                tb_mapBC.Text        = "";
                tb_mapBD.Text        = "";
                tb_mapBE.Text        = "";
                tb_mapBF.Text        = "";
                tb_mapC0.Text        = "";
                tb_mapC1.Text        = "";
                tb_mapC2.Text        = "";
                tb_mapC3.Text        = "";
                tb_mapC4.Text        = "";
                tb_mapC5.Text        = "";
                tb_mapC6.Text        = "";
                tb_mapC7.Text        = "";
                tb_mapC8.Text        = "";
                tb_mapC9.Text        = "";
                tb_mapCA.Text        = "";
                tb_mapCB.Text        = "";
                tb_mapCC.Text        = "";
                tb_mapCD.Text        = "";
                tb_mapCE.Text        = "";
                tb_mapCF.Text        = "";
                tb_mapD0.Text        = "";
                tb_mapD1.Text        = "";
                tb_mapD2.Text        = "";
                tb_mapD3.Text        = "";
                tb_mapD4.Text        = "";
                tb_mapD5.Text        = "";
                tb_mapD6.Text        = "";
                tb_mapD7.Text        = "";
                tb_mapD8.Text        = "";
                tb_mapD9.Text        = "";
                tb_mapDA.Text        = "";
                tb_mapDB.Text        = "";
                tb_mapDC.Text        = "";
                tb_mapDD.Text        = "";
                tb_mapDE.Text        = "";
                tb_mapDF.Text        = "";
                tb_mapE0.Text        = "";
                tb_mapE1.Text        = "";
                tb_mapE2.Text        = "";
                tb_mapE3.Text        = "";
                tb_mapE4.Text        = "";
                tb_mapE5.Text        = "";
                tb_mapE6.Text        = "";
                tb_mapE7.Text        = "";
                tb_mapE8.Text        = "";
                tb_mapE9.Text        = "";
                tb_mapEA.Text        = "";
                tb_mapEB.Text        = "";
                tb_mapEC.Text        = "";
                tb_mapED.Text        = "";
                tb_mapEE.Text        = "";
                tb_mapEF.Text        = "";
                tb_mapF0.Text        = "";
                tb_mapF1.Text        = "";
                tb_mapF2.Text        = "";
                tb_mapF3.Text        = "";
                tb_mapF4.Text        = "";
                tb_mapF5.Text        = "";
                tb_mapF6.Text        = "";
                tb_mapF7.Text        = "";
                tb_mapF8.Text        = "";
                tb_mapF9.Text        = "";
                tb_mapFA.Text        = "";
                tb_mapFB.Text        = "";
                tb_mapFC.Text        = "";
                tb_mapFD.Text        = "";
                tb_mapFE.Text        = "";
                tb_mapFF.Text        = "";
            }
            // Computes a height for each cell of the 3D surface using integer arithmetic on the
            // raw byte. mapKind does not change inside the loops, so one formula applies to the
            // whole grid. The heights are used twice below: as vertex Y values, and, through the
            // minimum of four corners, as color indices. Changing a formula therefore changes both
            // the shape and the coloring.
            int[,] mapHeight = new int[16, 16];
            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 16; j++)
                {
                    switch (mapKind)
                    {
                        case MAP_KIND_FUEL:
                            // Fuel: the height is 0x8C (140) minus the byte, so larger bytes sit
                            // lower. A byte of 0x80 (128) gives 12. Any byte above 140, such as
                            // 0xA0 (160), gives a negative height (-20 in that case); it is drawn
                            // below zero and clamped to color 0.
                            mapHeight[i, j] = 0x8c - maparray[i, j];
                            break;
                        case MAP_KIND_TIMING_BASE:
                            // Timing base: the height is (56 - byte) / 4, using C# integer
                            // division, which truncates toward zero. A byte of 20 gives 36 / 4 =
                            // 9, and 57 gives -1 / 4 = 0, the same as 56. A byte of 60 gives -4 /
                            // 4 = -1. Larger bytes again sit lower, in steps of one height unit
                            // per four byte values.
                            mapHeight[i, j] = (56-maparray[i, j]) / 4;
                            break;
                        case MAP_KIND_TIMING_ADVANCE:
                            // Timing advance: the height is 4 plus half the byte, rounded down, so
                            // it rises with the byte and never falls below 4. A byte of 10 gives
                            // 9, and so does 11. A byte of 255 gives 4 + 127 = 131, far above the
                            // top color index of 15, so most of this surface is drawn in the last
                            // brush.
                            mapHeight[i, j] = 4 + maparray[i, j] / 2;
                            break;
                        default:
                            return;
                    }
                }
            }
            // Removes every child after the first, leaving Children[0] in place and dropping the
            // 225 patches and two lights added by the previous call. Without this, each call would
            // add 227 more children, and old surfaces would overlap the new one. Any other child
            // placed past index 0 before this call is also removed here. With zero or one child
            // the loop does not run.
            while (viewport3D.Children.Count > 1)
            {
                viewport3D.Children.RemoveAt(1);
            }
            // These are 16 brushes indexed by height. Index 0 is pure red, and the colors run
            // through orange to yellow at 4, green at 8, cyan at 12 and blue at 15, with one
            // channel moving by roughly 64 per step. Low patches are red and high ones blue. Under
            // the fuel and timing base formulas a larger byte gives a lower height, so larger
            // bytes show redder; under the advance formula they show bluer.
            Brush[] colors = new Brush[16];
            colors[0x0] = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            colors[0x1] = new SolidColorBrush(Color.FromRgb(255, 64, 0));
            colors[0x2] = new SolidColorBrush(Color.FromRgb(255, 128, 0));
            colors[0x3] = new SolidColorBrush(Color.FromRgb(255, 192, 0));
            colors[0x4] = new SolidColorBrush(Color.FromRgb(255, 255, 0));
            colors[0x5] = new SolidColorBrush(Color.FromRgb(192, 255, 0));
            colors[0x6] = new SolidColorBrush(Color.FromRgb(128, 255, 0));
            colors[0x7] = new SolidColorBrush(Color.FromRgb(64, 255, 0));
            colors[0x8] = new SolidColorBrush(Color.FromRgb(0, 255, 0));
            colors[0x9] = new SolidColorBrush(Color.FromRgb(0, 255, 64));
            colors[0xA] = new SolidColorBrush(Color.FromRgb(0, 255, 128));
            colors[0xB] = new SolidColorBrush(Color.FromRgb(0, 255, 192));
            colors[0xC] = new SolidColorBrush(Color.FromRgb(0, 255, 255));
            colors[0xD] = new SolidColorBrush(Color.FromRgb(0, 192, 255));
            colors[0xE] = new SolidColorBrush(Color.FromRgb(0, 126, 255));
            colors[0xF] = new SolidColorBrush(Color.FromRgb(0, 64, 255));
            // Walks 15 by 15 patches rather than 16 by 16, because each patch joins a cell to its
            // right and lower neighbours. Patch (i, j) spans cells i to i+1 and j to j+1, so cells
            // in the last row and column appear only as far corners. This gives 225 patches, and
            // 225 children, per call.
            for (int i = 0; i < 15; i++)
            {
                for (int j = 0; j < 15; j++)
                {
                    MapQuad quad = new MapQuad();

                    // These are the patch's four corner heights: v0 is [i, j], v1 is [i, j+1], v2
                    // is [i+1, j] and v3 is [i+1, j+1]. They follow the same order as the vertices
                    // built below.
                    double v0 = mapHeight[i + 0, j + 0];
                    double v1 = mapHeight[i + 0, j + 1];
                    double v2 = mapHeight[i + 1, j + 0];
                    double v3 = mapHeight[i + 1, j + 1];
                    // The patch color follows its lowest corner. For example, corners of 3, 5, 7
                    // and 2 give vm = 2, so the patch uses colors[2], an orange.
                    double vm = Math.Min(v0, Math.Min(v1, Math.Min(v2, v3)));
                    // Clamps the minimum to the range 0 to 15 before it indexes the brush array,
                    // so negative heights map to 0 (red) and anything above 15 maps to 15 (blue).
                    // Without the clamp, colors[idx] would fall outside the 16 entries. The
                    // integer cast loses nothing, because heights are whole numbers held as
                    // doubles.
                    int idx = (int)Math.Max(Math.Min(0x0f, vm), 0);

                    // Vertex X is the column j, Y is the height and Z is the row i times 1.4, so
                    // rows are spaced wider than columns. Patch (2, 3) has its first corner at (3,
                    // height[2,3], 2.8) and its last at (4, height[3,4], 4.2). The corners are
                    // numbered 0 to 3 as top-left, top-right, bottom-left and bottom-right.
                    quad.vertices = new Point3D[4]
                        { new Point3D((j + 0)*1, mapHeight[i + 0, j + 0], (i + 0)*1.4),
                            new Point3D((j + 1)*1, mapHeight[i + 0, j + 1], (i + 0)*1.4),
                            new Point3D((j + 0)*1, mapHeight[i + 1, j + 0], (i + 1)*1.4),
                            new Point3D((j + 1)*1, mapHeight[i + 1, j + 1], (i + 1)*1.4) };

                    // The MapQuad indexer is read with two corner orders, 0,1,2,3 and 1,0,3,2, and
                    // SelectMany joins both results into one flat Point3D array. The second order
                    // swaps the corners within each row pair. The mesh below is given no
                    // TriangleIndices, so WPF reads Positions three at a time as triangles, and
                    // the array length must stay a multiple of three.
                    Point3D[] triangles = new[] { quad[0, 1, 2, 3], quad[1, 0, 3, 2] }
                        .SelectMany(x => x).ToArray();

                    // Builds one GeometryModel3D per patch, holding only positions and a
                    // DiffuseMaterial with the brush chosen above. No normals are supplied, so WPF
                    // generates them from the triangles. A DiffuseMaterial shows color only under
                    // the lights added after the loop.
                    GeometryModel3D m = new GeometryModel3D()
                    { Geometry = new MeshGeometry3D() { Positions = new Point3DCollection(triangles) }, Material = new DiffuseMaterial(colors[idx]) };
                    // Each patch is wrapped in its own ModelVisual3D and appended. One call
                    // therefore adds 225 children, and the removal loop above takes them out again
                    // on the next call.
                    viewport3D.Children.Add(new ModelVisual3D() { Content = m });
                }
            }
            // Adds two white directional lights whose directions differ only in the sign of Y: one
            // points downward and one upward. Faces turned up and faces turned down both receive
            // light. The other components are shared: 30 along X and -25 along Z.
            DirectionalLight dirLight = new DirectionalLight(Colors.White, new Vector3D(30, -45, -25));
            DirectionalLight dirLight2 = new DirectionalLight(Colors.White, new Vector3D(30, 45, -25));
            // The lights are added after the patches, as the last two children. Because they sit
            // past index 0, the next call removes them together with the patches before adding a
            // fresh pair.
            viewport3D.Children.Add(new ModelVisual3D() { Content = dirLight });
            viewport3D.Children.Add(new ModelVisual3D() { Content = dirLight2 });
        }

    }

}

/*
 * Drives a USB device through vendor control transfers: loading a built-in firmware image into
 * controller RAM, reading and writing EEPROM fields, programming an FPGA image, exercising an
 * external memory, sending hand-built requests, and turning menu input into shared command codes.
 * The device methods put request code, value, index and often direction into
 * usbDevice.m_ctrlEndPont before calling DoControlRead, DoControlWrite or DoControlOut, so that
 * endpoint is the state they share. The VRWriteEEPROM methods unlock before writing, except on
 * FDMS1 with firmware major 0 or 1, and relock on both the normal and the exception path. Text
 * helpers parse hex records, hex strings and file paths for these operations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

static partial class Module1
{
    /// <summary>
    /// Binds the ANSI MessageBox export of user32. Both strings are marshaled as null-terminated
    /// ANSI text, and the int the dialog returns is passed back. The window handle is a raw
    /// pointer, so a caller needs an unsafe context.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32", CharSet= System.Runtime.InteropServices.CharSet.Ansi, EntryPoint="MessageBox", CallingConvention= System.Runtime.InteropServices.CallingConvention.Winapi)]
    public static extern unsafe int MessageBox(HWND__* hWnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string pText, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string pCaption, uint uType);

    /// <summary>
    /// Decodes a byte array as UTF-8 by copying it to unmanaged memory and building the string from
    /// that pointer. All managedArray.Length bytes are decoded, so zero padding after the text
    /// stays in the result as '\0' characters: a 32-byte serial field holding "AB" gives a
    /// 32-character string. Invalid sequences become replacement characters, because the
    /// UTF8Encoding is created without error throwing. If the copy or decode throws, the message is
    /// printed and null is returned.
    /// </summary>
    internal static unsafe string CliArrayToStringConversion(byte[] managedArray)
    {
        string result = null;
        // Marshal.SizeOf of a boxed byte is 1, so the allocation is exactly one byte per array
        // element.
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf((object)managedArray[0]) * managedArray.Length);
        try
        {
            Marshal.Copy(managedArray, 0, buffer, managedArray.Length);
            // The (sbyte*, start, length, Encoding) constructor decodes exactly the given length
            // and does not stop at a zero byte.
            result = new string((sbyte*)buffer.ToPointer(), 0, managedArray.Length, new UTF8Encoding());
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("\tException: {0}", ex.Message);
            Console.WriteLine("");
        }
        finally
        {
            // The unmanaged buffer is freed on every path, including after an exception in the
            // copy or the decode.
            Marshal.FreeHGlobal(buffer);
        }
        return result;
    }

    // Intel HEX image of the vendor-request loader firmware for the USB controller RAM
    internal static List<string> GetVendAx()
    {
        List<string> lines = new List<string>();
        // The records need not be in address order: LoadVendAxToRAM starts a new transfer whenever
        // a record's address does not follow the previous one.
        try
        {
            lines.Add(":10032C00E4F52CF52BF52AF529C203C200C202C252");
            lines.Add(":10033C0001120D447E087FB88E0A8F0B751208755A");
            lines.Add(":10034C0013CA7508087509D47510087511F475145D");
            lines.Add(":10035C000975151490E680E030E70E85080C8509C8");
            lines.Add(":10036C000D85100E85110F800C85100C85110D85D7");
            lines.Add(":10037C00080E85090FEE54E07003020495752D00EC");
            lines.Add(":10038C00752E807E087FB88E2F8F30C3743E9FFFF2");
            lines.Add(":10039C0074099ECF2402CF3400FEE48F288E27F5FB");
            lines.Add(":1003AC0026F525F524F523F522F521AF28AE27AD4A");
            lines.Add(":1003BC0026AC25AB24AA23A922A821C312098F504D");
            lines.Add(":1003CC0026E52E2524F582E52D3523F58374CDF015");
            lines.Add(":1003DC00E5242401F524E43523F523E43522F52224");
            lines.Add(":1003EC00E43521F52180C4E4F524F523F522F5212B");
            lines.Add(":1003FC00AF28AE27AD26AC25AB24AA23A922A82171");
            lines.Add(":10040C00C312098F5031AE23AF24E5302FF582E5AE");
            lines.Add(":10041C002F3EF583E0FDE52E2FF582E52D3EF5838D");
            lines.Add(":10042C00EDF0EF2401F524E43EF523E43522F5222A");
            lines.Add(":10043C00E43521F52180B9852D0A852E0B74B8245D");
            lines.Add(":10044C0080FF740834FFFEC3E5139FF513E5129E7D");
            lines.Add(":10045C00F512C3E50D9FF50DE50C9EF50CC3E50FEC");
            lines.Add(":10046C009FF50FE50E9EF50EC3E5099FF509E5080E");
            lines.Add(":10047C009EF508C3E5119FF511E5109EF510C3E537");
            lines.Add(":10048C00159FF515E5149EF514D2E843D82090E697");
            lines.Add(":10049C0068E04409F090E65CE0443DF0D2AF538E46");
            lines.Add(":1004AC00F8C2033001051204E8C201300329120717");
            lines.Add(":1004BC00FD5024C203120CAB20001690E682E030F3");
            lines.Add(":1004CC00E704E020E1EF90E682E030E604E020E093");
            lines.Add(":0C04DC00E4120BE2120D4D1207FF80C766");
            lines.Add(":1004E80090E6B9E070030205C314700302062924DC");
            lines.Add(":1004F800FE700302065D24FB70030205BD14700341");
            lines.Add(":100508000205B71470030205AB1470030205B12489");
            lines.Add(":1005180005600302068B120D4F400302069790E612");
            lines.Add(":10052800BBE024FE602C14604724FD601614603183");
            lines.Add(":1005380024067065E50A90E6B3F0E50B90E6B4F0A2");
            lines.Add(":10054800020697E51290E6B3F0E51390E6B4F002E0");
            lines.Add(":100558000697E50C90E6B3F0E50D90E6B4F00206D8");
            lines.Add(":1005680097E50E90E6B3F0E50F90E6B4F002069733");
            lines.Add(":1005780090E6BAE0FF120C0EAA06A9077B01EA4929");
            lines.Add(":10058800600DEE90E6B3F0EF90E6B4F002069790B7");
            lines.Add(":10059800E6A0E04401F002069790E6A0E04401F0EE");
            lines.Add(":1005A800020697120D1A020697120D3402069712C8");
            lines.Add(":1005B8000D2C020697120D08020697120D514003E2");
            lines.Add(":1005C80002069790E6B8E0247F6028146039240278");
            lines.Add(":1005D8007046A200E433FF25E0FFA202E4334F9007");
            lines.Add(":1005E800E740F0E4A3F090E68AF090E68B7402F01E");
            lines.Add(":1005F800020697E490E740F0A3F090E68AF090E6D0");
            lines.Add(":100608008B7402F0020697E490E741F090E68AF0D6");
            lines.Add(":1006180090E68B7402F0807790E6A0E04401F080C9");
            lines.Add(":100628006E120D53506990E6B8E024FE601824025B");
            lines.Add(":10063800705D90E6BAE0B40104C200805290E6A072");
            lines.Add(":10064800E04401F0804990E6BAE0604390E6A0E01B");
            lines.Add(":100658004401F0803A120D55503590E6B8E024FE7A");
            lines.Add(":1006680060182402702990E6BAE0B40104D2008030");
            lines.Add(":100678001E90E6A0E04401F0801590E6A0E0440159");
            lines.Add(":10068800F0800C120080500790E6A0E04401F09042");
            lines.Add(":06069800E6A0E04480F042");
            lines.Add(":01069E002239");
            lines.Add(":03003300020D4972");
            lines.Add(":040D490053D8EF325A");
            lines.Add(":1008B800120100020000004047050210000001027A");
            lines.Add(":1008C80000010A06000200000040010009022000A1");
            lines.Add(":1008D800010100A0320904000002FF000000070522");
            lines.Add(":1008E8000202000200070586020002000902200039");
            lines.Add(":1008F800010100A0320904000002FF000000070502");
            lines.Add(":1009080001024000000705810240000004030904B9");
            lines.Add(":1009180010034300790070007200650073007300D3");
            lines.Add(":10092800160345005A002D005500530042002000D0");
            lines.Add(":080938004600580032000000E7");
            lines.Add(":050D4400D200020D3C8D");
            lines.Add(":0107FF0022D7");
            lines.Add(":0207FD00D32205");
            lines.Add(":020D4D00D322AF");
            lines.Add(":020D4F00D322AD");
            lines.Add(":080D2C0090E6BAE0F51ED322A7");
            lines.Add(":100D080090E740E51EF0E490E68AF090E68B04F068");
            lines.Add(":020D1800D322E4");
            lines.Add(":080D340090E6BAE0F51CD322A1");
            lines.Add(":100D1A0090E740E51CF0E490E68AF090E68B04F058");
            lines.Add(":020D2A00D322D2");
            lines.Add(":020D5100D322AB");
            lines.Add(":020D5300D322A9");
            lines.Add(":020D5500D322A7");
            lines.Add(":1000800090E678E05410FFC4540F4450F51D13E47B");
            lines.Add(":1000900033F51F90E6B9E0245EB40B004003020381");
            lines.Add(":1000A0002A9000A8F82828730201A20201A20201E6");
            lines.Add(":1000B0001D0200C90200E302010302014C02019C7F");
            lines.Add(":1000C00002012602013902017290E740E51FF0E4C7");
            lines.Add(":1000D00090E68AF090E68B04F090E6A0E04480F091");
            lines.Add(":1000E00002032A90E600E0FFC4540F90E740F0E4DA");
            lines.Add(":1000F00090E68AF090E68B04F090E6A0E04480F071");
            lines.Add(":1001000002032A90E740740FF0E490E68AF090E64C");
            lines.Add(":100110008B04F090E6A0E04480F002032A90E6BA57");
            lines.Add(":10012000E0F51D02032A90E67AE054FEF0E490E642");
            lines.Add(":100130008AF090E68BF002032A90E67AE04401F020");
            lines.Add(":10014000E490E68AF090E68BF002032A90E7407490");
            lines.Add(":1001500007F0E490E68AF090E68B04F090E6A0E0E9");
            lines.Add(":100160004480F07FE87E03120A75D204120BB502B8");
            lines.Add(":10017000032A90E6B5E054FEF090E6BFE090E68AF0");
            lines.Add(":10018000F090E6BEE090E68BF090E6BBE090E6B340");
            lines.Add(":10019000F090E6BAE090E6B4F002032A751F01433E");
            lines.Add(":1001A0001D0190E6BAE0753100F532A3E0FEE4EE01");
            lines.Add(":1001B000423190E6BEE0753300F534A3E0FEE4EE94");
            lines.Add(":1001C000423390E6B8E064C06003020292E5344531");
            lines.Add(":1001D00033700302032A90E6A0E020E1F9C3E5347E");
            lines.Add(":1001E0009440E533940050088533358534368006D5");
            lines.Add(":1001F00075350075364090E6B9E0B4A335E4F537BF");
            lines.Add(":10020000F538C3E5389536E53795355060E5322544");
            lines.Add(":1002100038F582E5313537F583E0FF74402538F550");
            lines.Add(":1002200082E434E7F583EFF00538E53870D405371C");
            lines.Add(":1002300080D0E4F537F538C3E5389536E5379535A0");
            lines.Add(":10024000501874402538F582E434E7F58374CDF016");
            lines.Add(":100250000538E53870E1053780DDAD367AE779405D");
            lines.Add(":100260007EE77F40AB07AF32AE311207A7E490E6DE");
            lines.Add(":100270008AF090E68BE536F02532F532E5353531FA");
            lines.Add(":10028000F531C3E5349536F534E5339535F533026C");
            lines.Add(":1002900001CD90E6B8E06440600302032AE53445EE");
            lines.Add(":1002A00033700302032AE490E68AF090E68BF09024");
            lines.Add(":1002B000E6A0E020E1F990E68BE0753500F5369098");
            lines.Add(":1002C000E6B9E0B4A335E4F537F538C3E53895363B");
            lines.Add(":1002D000E5379535503874402538F582E434E7F534");
            lines.Add(":1002E00083E0FFE5322538F582E5313537F583EFD8");
            lines.Add(":1002F000F00538E53870D4053780D0AD367AE77927");
            lines.Add(":10030000407EE77F40AB07AF32AE31120AECE536F4");
            lines.Add(":100310002532F532E5353531F531C3E5349536F51D");
            lines.Add(":0B03200034E5339535F53302029DC330");
            lines.Add(":01032B0022AF");
            lines.Add(":100B8700C0E0C083C082C085C084C08675860090DF");
            lines.Add(":100B9700E6B5E04401F0D2015391EF90E65D7401B0");
            lines.Add(":0E0BA700F0D086D084D085D082D083D0E032CA");
            lines.Add(":100C6100C0E0C083C082C085C084C0867586005341");
            lines.Add(":100C710091EF90E65D7404F0D086D084D085D08267");
            lines.Add(":050C8100D083D0E03239");
            lines.Add(":100C8600C0E0C083C082C085C084C086758600531C");
            lines.Add(":100C960091EF90E65D7402F0D086D084D085D08244");
            lines.Add(":050CA600D083D0E03214");
            lines.Add(":1009E900C0E0C083C082C085C084C086758600907F");
            lines.Add(":1009F900E680E030E70E85080C85090D85100E8527");
            lines.Add(":100A0900110F800C85100C85110D85080E85090FB5");
            lines.Add(":100A19005391EF90E65D7410F0D086D084D085D0E4");
            lines.Add(":060A290082D083D0E03210");
            lines.Add(":100C3A00C0E0C083C082C085C084C086758600D2E9");
            lines.Add(":100C4A00035391EF90E65D7408F0D086D084D08586");
            lines.Add(":070C5A00D082D083D0E0320C");
            lines.Add(":100A2F00C0E0C083C082C085C084C0867586009038");
            lines.Add(":100A3F00E680E030E70E85080C85090D85100E85E0");
            lines.Add(":100A4F00110F800C85100C85110D85080E85090F6F");
            lines.Add(":100A5F005391EF90E65D7420F0D086D084D085D08E");
            lines.Add(":060A6F0082D083D0E032CA");
            lines.Add(":010D57003269");
            lines.Add(":010D58003268");
            lines.Add(":010D59003267");
            lines.Add(":010D5A003266");
            lines.Add(":010D5B003265");
            lines.Add(":010D5C003264");
            lines.Add(":010D5D003263");
            lines.Add(":010D5E003262");
            lines.Add(":010D5F003261");
            lines.Add(":010D60003260");
            lines.Add(":010D6100325F");
            lines.Add(":010D6200325E");
            lines.Add(":010D6300325D");
            lines.Add(":010D6400325C");
            lines.Add(":010D6500325B");
            lines.Add(":010D6600325A");
            lines.Add(":010D67003259");
            lines.Add(":010D68003258");
            lines.Add(":010D69003257");
            lines.Add(":010D6A003256");
            lines.Add(":010D6B003255");
            lines.Add(":010D6C003254");
            lines.Add(":010D6D003253");
            lines.Add(":010D6E003252");
            lines.Add(":010D6F003251");
            lines.Add(":010D70003250");
            lines.Add(":010D7100324F");
            lines.Add(":010D7200324E");
            lines.Add(":010D7300324D");
            lines.Add(":010D7400324C");
            lines.Add(":010D7500324B");
            lines.Add(":010D7600324A");
            lines.Add(":010D77003249");
            lines.Add(":010D78003248");
            lines.Add(":010D79003247");
            lines.Add(":010D7A003246");
            lines.Add(":0609A000AB07AA06AC053E");
            lines.Add(":1009A600E4FDE51F6010EA7E000DEE2400F582E40A");
            lines.Add(":1009B600340EF583EAF0EBAE050D74002EF582E4F5");
            lines.Add(":1009C600340EF583EBF0AF050D74002FF582E43499");
            lines.Add(":1009D6000EF583ECF07A0E7B00AF1D120CECAF1D0A");
            lines.Add(":0309E600020AB64C");
            lines.Add(":0A0AEC008E398F3A8D3B8A3C8B3D1A");
            lines.Add(":100AF600E4F53EE53EC3953B5020053AE53AAE396E");
            lines.Add(":100B06007002053914FFE53D253EF582E4353CF5D6");
            lines.Add(":0A0B160083E0FD1209A0053E80D91E");
            lines.Add(":010B200022B2");
            lines.Add(":0A07A7008E398F3A8D3B8A3C8B3D62");
            lines.Add(":1007B100E4FDF53EE51F6012E539FF7E000DEE24F4");
            lines.Add(":1007C10000F582E4340EF583EFF0E53AAE050D74E1");
            lines.Add(":1007D100002EF582E4340EF583E53AF07A0E7B00C3");
            lines.Add(":1007E100AF1D120CECAB3DAA3CAD3BAF1D020CD0D2");
            lines.Add(":03004300020800B0");
            lines.Add(":03005300020800A0");
            lines.Add(":10080000020B8700020C8600020C6100020C3A0009");
            lines.Add(":100810000209E900020A2F00020D5700020D5800DC");
            lines.Add(":10082000020D5900020D5A00020D5B00020D5C0022");
            lines.Add(":10083000020D5D00020D5E00020D5F00020D600002");
            lines.Add(":10084000020D6100020D5800020D6200020D6300EE");
            lines.Add(":10085000020D6400020D6500020D6600020D6700C6");
            lines.Add(":10086000020D6800020D5800020D5800020D5800DC");
            lines.Add(":10087000020D6900020D6A00020D6B00020D6C0092");
            lines.Add(":10088000020D6D00020D6E00020D6F00020D700072");
            lines.Add(":10089000020D7100020D7200020D7300020D740052");
            lines.Add(":1008A000020D7500020D7600020D7700020D780032");
            lines.Add(":0808B000020D7900020D7A002F");
            lines.Add(":100BE20090E682E030E004E020E60B90E682E0301E");
            lines.Add(":100BF200E119E030E71590E680E04401F07F147ED1");
            lines.Add(":0C0C020000120A7590E680E054FEF0221B");
            lines.Add(":100CAB0090E682E044C0F090E681F04387010000BB");
            lines.Add(":040CBB000000002213");
            lines.Add(":070BB50090E680E04408F027");
            lines.Add(":030BBC00E4F53924");
            lines.Add(":100BBF00300404E04402F07FDC7E05120A7590E6F3");
            lines.Add(":100BCF005D74FFF090E65FF05391EF90E680E05494");
            lines.Add(":030BDF00F7F0220A");
            lines.Add(":100A75008E3A8F3B90E600E05418700DE53AC313AB");
            lines.Add(":100A8500F53AE53B13F53B801590E600E05418FF79");
            lines.Add(":100A9500BF100BE53B25E0F53BE53A33F53AE53B81");
            lines.Add(":100AA500153BAE3A7002153A4E6005120CBF80EE4A");
            lines.Add(":010AB500221E");
            lines.Add(":080D3C00E4F51BD2E9D2AF225D");
            lines.Add(":100AB60090E678E020E6F9C2E990E678E04480F036");
            lines.Add(":100AC600EF25E090E679F090E678E030E0F990E600");
            lines.Add(":100AD60078E04440F090E678E020E6F990E678E0A9");
            lines.Add(":060AE60030E1D6D2E92246");
            lines.Add(":100B5500A90790E678E020E6F9E51B702390E67892");
            lines.Add(":100B6500E04480F0E925E090E679F08D16AF03A921");
            lines.Add(":100B7500077517018A188919E4F51A751B01D3221F");
            lines.Add(":020B8500C32289");
            lines.Add(":100B2100A90790E678E020E6F9E51B702590E678C4");
            lines.Add(":100B3100E04480F0E925E0440190E679F08D16AFBC");
            lines.Add(":100B410003A9077517018A188919E4F51A751B039A");
            lines.Add(":040B5100D322C322C6");
            lines.Add(":03004B0002069F0B");
            lines.Add(":10069F00C0E0C083C082C085C084C086758600C09C");
            lines.Add(":1006AF00D075D000C000C001C002C003C006C00793");
            lines.Add(":1006BF0090E678E030E206751B0602078990E6782F");
            lines.Add(":1006CF00E020E10CE51B64026006751B0702078939");
            lines.Add(":1006DF00E51B24FE605F14603624FE700302077A68");
            lines.Add(":1006EF0024FC700302078624086003020789AB17F6");
            lines.Add(":1006FF00AA18A919AF1A051A8F827583001209401B");
            lines.Add(":10070F0090E679F0E51A65167070751B05806B9091");
            lines.Add(":10071F00E679E0AB17AA18A919AE1A8E8275830075");
            lines.Add(":10072F0012096D751B02E5166401704E90E678E0B4");
            lines.Add(":10073F004420F08045E51624FEB51A0790E678E0D0");
            lines.Add(":10074F004420F0E51614B51A0A90E678E04440F01C");
            lines.Add(":10075F00751B0090E679E0AB17AA18A919AE1A8E8F");
            lines.Add(":10076F008275830012096D051A800F90E678E044B8");
            lines.Add(":10077F0040F0751B008003751B005391DFD007D02D");
            lines.Add(":10078F0006D003D002D001D000D0D0D086D084D0F4");
            lines.Add(":08079F0085D082D083D0E03246");
            lines.Add(":020C0E00A90734");
            lines.Add(":100C1000AE14AF158F828E83A3E064037017AD010D");
            lines.Add(":100C200019ED7001228F828E83E07C002FFDEC3E57");
            lines.Add(":090C3000FEAF0580DF7E007F00AD");
            lines.Add(":010C39002298");
            lines.Add(":100CD000120B21E51B24FA600E146006240770F342");
            lines.Add(":0C0CE000D322E4F51BD322E4F51BD32241");
            lines.Add(":100CEC00120B55E51B24FA600E146006240770F3F2");
            lines.Add(":0C0CFC00D322E4F51BD322E4F51BD32225");
            lines.Add(":100CBF007400F58690FDA57C05A3E582458370F948");
            lines.Add(":010CCF002202");
            lines.Add(":030000000207F103");
            lines.Add(":0C07F100787FE4F6D8FD75813E02032CF1");
            lines.Add(":10094000BB010CE58229F582E5833AF583E022506C");
            lines.Add(":1009500006E92582F8E622BBFE06E92582F8E222B6");
            lines.Add(":0D096000E58229F582E5833AF583E49322D0");
            lines.Add(":10096D00F8BB010DE58229F582E5833AF583E8F0C0");
            lines.Add(":10097D00225006E92582C8F622BBFE05E92582C86C");
            lines.Add(":02098D00F22254");
            lines.Add(":10098F00EB9FF5F0EA9E42F0E99D42F0E89C45F0BE");
            lines.Add(":01099F002235");
            lines.Add(":00000001FF");
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("GetVendAx() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            // An empty list still makes LoadVendAxToRAM reset the controller and print OK, without
            // writing any bytes.
            return new List<string>();
        }
        return lines;
    }

    /// <summary>
    /// Parses pairs of hex digits into buf and returns how many bytes it wrote. Case and
    /// surrounding spaces are ignored, and an odd final digit is dropped: " 0a1B7" gives 0x0A and
    /// 0x1B and returns 2. If a pair is not hex or buf is too short, the exception is printed and 0
    /// is returned, but bytes already written stay in buf: "ABCD" into a one-byte buffer leaves
    /// 0xAB there. Callers judge success by comparing the count with the count they expected.
    /// </summary>
    internal static int Hex2Bytes(string byteChars, byte[] buf)
    {
        int count = 0;
        try
        {
            string text = byteChars.ToUpper().Trim();
            count = text.Length / 2;
            for (int index = 0; index < count; index++)
            {
                // index << 1 is the character offset of byte index, so byte 3 comes from
                // characters 6 and 7.
                buf[index] = Convert.ToByte(text.Substring(index << 1, 2), 16);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("Hex2Bytes() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return 0;
        }
        return count;
    }

    /// <summary>
    /// Packs the characters of a string into a ulong, after upper-casing and trimming, with the
    /// first character in the highest used byte: "ab" becomes "AB" and gives 0x4142. Each character
    /// code is ORed into the low byte, and the total is shifted left eight bits before the next
    /// character, but not after the last. With more than eight characters the earliest are shifted
    /// out of the 64 bits, and a code above 0xFF overlaps the previous character's byte. On an
    /// exception the message is printed and 0 is returned.
    /// </summary>
    internal static ulong Txt2Long(string byteChars)
    {
        ulong value = 0ul;
        try
        {
            string text = byteChars.ToUpper().Trim();
            int length = text.Length;
            for (int index = 0; index < length; index++)
            {
                value |= (ulong)Convert.ToInt32(text[index]);
                if (index < length - 1)
                {
                    value <<= 8;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("Txt2Int() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return 0ul;
        }
        return value;
    }

    /// <summary>
    /// Writes the single byte ucStop to address 0xE600 with request 0xA0. LoadVendAxToRAM uses the
    /// same request to write firmware bytes at the address held in value. LoadVendAxToRAM calls
    /// this with 1 before its download and with 0 after it, and ResetCyRAM sends the same transfer,
    /// labelling 1 as holding the RAM in reset. The endpoint is left with value 0xE600, so later
    /// transfers must set their own value. The write result is not returned.
    /// </summary>
    internal static void ResetFX2(byte ucStop, WinusbDevice.CWinUsbDevice usbDevice)
    {
        byte[] data = new byte[1];
        data[0] = ucStop;
        usbDevice.m_ctrlEndPont.SetRequestCode(0xA0);
        usbDevice.m_ctrlEndPont.SetValue(0xE600);
        usbDevice.m_ctrlEndPont.SetIndex(0);
        usbDevice.DoControlWrite(data, 1);
    }

    /// <summary>
    /// Downloads the data of hex records below address 8192 into device RAM with request 0xA0,
    /// between ResetFX2(1) and ResetFX2(0). The list is edited in place: non-data records are
    /// removed, and each remaining line is cut down to four address digits followed by its data
    /// digits. Contiguous records are merged into one write of at most 4095 bytes, and a new write
    /// starts at each address gap. A failed write only prints an error and the download goes on.
    /// Exceptions are printed and swallowed, so the caller gets no result.
    /// </summary>
    internal static void LoadVendAxToRAM(List<string> sList, WinusbDevice.CWinUsbDevice usbDevice)
    {
        Console.Write("Loading VendAx file..........................");
        try
        {
            // keep data records only
            for (int index = sList.Count - 1; index >= 0; index--)
            {
                // Characters 7 and 8 are the record type. A nonzero type removes the line, while
                // an empty line is kept and skipped later. Walking backwards lets RemoveAt run
                // without shifting entries that have not been visited yet.
                if (sList[index].Length != 0 && (Convert.ToInt32(sList[index].Substring(7, 2), 16) & int.MaxValue) != 0)
                {
                    sList.RemoveAt(index);
                }
            }

            // reduce each record to address followed by data
            for (int index = 0; index < sList.Count; index++)
            {
                // Text from "//" onward is dropped, so a record line may carry a trailing comment.
                int commentPos = sList[index].IndexOf("//");
                if (commentPos > 0)
                {
                    sList[index] = sList[index].Substring(0, commentPos);
                }
                if (sList[index].Length != 0)
                {
                    // Characters 1–2 give the byte count and 3–6 the address. A record
                    // ":03012000AABBCC" followed by its checksum becomes "0120AABBCC": the count
                    // 0x03 keeps six data digits from offset 9, and the checksum digits after them
                    // are discarded.
                    string address = sList[index].Substring(3, 4);
                    // The byte count times two is the number of data digits to keep.
                    int dataLength = Convert.ToInt32(sList[index].Substring(1, 2), 16) << 1;
                    string data = sList[index].Substring(9, dataLength);
                    sList[index] = string.Concat(address, data);
                }
            }

            // ResetFX2 leaves value at 0xE600, so the three calls after it set request 0xA0 again
            // and put the write address back to 0.
            ResetFX2(1, usbDevice);
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA0);
            // Value 0 must be in place before the loop, because a flush happens only at an address
            // gap: a first record at address 0 is appended to the empty pending text and is later
            // written at this value.
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0);

            // pending holds the hex digits of the current run of contiguous bytes, nextAddress the
            // address that would continue that run, and pendingBytes the run's size including the
            // record being examined.
            string pending = "";
            int nextAddress = 0;
            int pendingBytes = 0;
            byte[] buffer = new byte[4096];
            for (int index = 0; index < sList.Count; index++)
            {
                int address = Convert.ToInt32(sList[index].Substring(0, 4), 16);
                // Each line is now four address digits plus two digits per byte, so a 16-byte
                // record gives byteCount 16.
                int byteCount = (sList[index].Length - 4) / 2;
                uint endAddress = (uint)(byteCount + address);
                // Only addresses below 8192 are written; higher records are skipped without a
                // message. A record that crosses 8192 is cut: one at 0x1FF8 with 16 bytes ends at
                // 0x2008, so byteCount becomes 8.
                if (address < 8192)
                {
                    if (endAddress > 8192u)
                    {
                        byteCount = 8192 - address;
                    }
                    pendingBytes += byteCount;
                    // A record joins the run only if it starts where the run ended and the run
                    // stays under 4096 bytes, the size of buffer. Records at 0x0100 (16 bytes) and
                    // 0x0110 (8 bytes) form one run of 24 bytes; a following record at 0x0200
                    // flushes those 24 bytes at 0x0100 and starts a new run.
                    if (address == nextAddress && pendingBytes < 4096)
                    {
                        pending = string.Concat(pending, sList[index].Substring(4, byteCount << 1));
                    }
                    else
                    {
                        int length = pending.Length / 2;
                        if (length != 0)
                        {
                            // Hex2Bytes fills the front of the shared 4096-byte buffer, and only
                            // the first length bytes are sent, so leftovers from a longer earlier
                            // run are never transmitted.
                            Hex2Bytes(pending, buffer);
                            // The bytes go to the address placed in value when this run began, so
                            // value may change only after this flush.
                            if (!usbDevice.DoControlWrite(buffer, (ushort)length))
                            {
                                Console.WriteLine(" ERROR: EEPROM not enabled.");
                            }
                        }
                        // Setting value here makes the next flush land at this record's address.
                        usbDevice.m_ctrlEndPont.SetValue((ushort)address);
                        // A cut record adds only its first byteCount bytes.
                        pending = sList[index].Substring(4, byteCount << 1);
                        pendingBytes = byteCount;
                    }
                    // nextAddress uses the possibly cut count, so it is the end of the bytes
                    // actually queued.
                    nextAddress = byteCount + address;
                }
            }

            // The last run is never flushed inside the loop, so it is sent here, before the
            // controller is released with ResetFX2(0).
            int lastLength = pending.Length / 2;
            if (lastLength != 0)
            {
                Hex2Bytes(pending, buffer);
                if (!usbDevice.DoControlWrite(buffer, (ushort)lastLength))
                {
                    Console.WriteLine(" ERROR: EEPROM not enabled.");
                }
            }
            ResetFX2(0, usbDevice);
            Console.WriteLine(" OK");
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("LoadVendAxToRAM() => Exception: {0}", ex.Message);
            Console.WriteLine("");
        }
    }

    /// <summary>
    /// Request 0xA9 reads two bytes. A failed read, or a reply of 0xCDCD, is taken to mean the
    /// EEPROM is not enabled.
    /// On success the endpoint is left set to the OUT direction with value and index 0, ready for a
    /// following write.
    /// </summary>
    internal static bool CheckEEpromEnabled(WinusbDevice.CWinUsbDevice usbDevice)
    {
        usbDevice.m_ctrlEndPont.SetRequestCode(0xA9);
        byte[] buffer = new byte[2];
        usbDevice.m_ctrlEndPont.SetValue(0);
        usbDevice.m_ctrlEndPont.SetIndex(0);
        Console.Write("Check EEPROM.................................");
        if (!usbDevice.DoControlRead(buffer, 2) || (buffer[0] << 8 | buffer[1]) == 0xCDCD)
        {
            Console.WriteLine(" ERROR: EEPROM not enabled.");
            return false;
        }
        Console.WriteLine(" OK");
        usbDevice.m_ctrlEndPont.SetDirection(0);
        usbDevice.m_ctrlEndPont.SetValue(0);
        usbDevice.m_ctrlEndPont.SetIndex(0);
        return true;
    }

    /// <summary>
    /// Sends the same one-byte write as ResetFX2 (request 0xA0, value 0xE600): 1 when hold is
    /// nonzero, 0 otherwise. Returns the write result. The 500 ms sleep follows every write,
    /// successful or not.
    /// </summary>
    internal static bool ResetCyRAM(WinusbDevice.CWinUsbDevice usbDevice, byte hold)
    {
        usbDevice.m_ctrlEndPont.SetRequestCode(0xA0);
        byte[] data = new byte[1];
        usbDevice.m_ctrlEndPont.SetValue(0xE600);
        usbDevice.m_ctrlEndPont.SetIndex(0);
        if (hold != 0)
        {
            data[0] = 1;
            Console.WriteLine("\tHold on RAM in reset.........................");
        }
        else
        {
            data[0] = 0;
            Console.WriteLine("\tHold off RAM in reset.........................");
        }
        bool ok = usbDevice.DoControlWrite(data, 1);
        Thread.Sleep(500);
        Console.WriteLine("");
        return ok;
    }

    /// <summary>
    /// Copies between a file and device memory using the request code and index the endpoint
    /// already holds. It takes the start address from the endpoint's current value and the
    /// direction from its current direction. With a nonzero direction it reads 8192 bytes in
    /// 512-byte blocks into an existing file; with direction 0 it writes the whole file in blocks
    /// of at most 512 bytes. Each block gets its own value, the start plus the block's offset, and
    /// a 1 ms pause follows each transfer. The caller must set these fields before calling.
    /// </summary>
    internal static bool PerformCtlfileTransferFromIICfile(string FWFilePath, WinusbDevice.CWinUsbDevice usbDevice)
    {
        bool result = false;
        Console.WriteLine("Loading firmware.............................");
        int address = usbDevice.m_ctrlEndPont.GetValue();
        try
        {
            int top;
            int left;
            if (usbDevice.m_ctrlEndPont.GetDirection() != 0)
            {
                using FileStream output = new FileStream(FWFilePath, FileMode.Open, FileAccess.Write);
                Console.Write("...................progress reading EEPROM at");
                top = Console.CursorTop;
                left = Console.CursorLeft;
                Console.SetCursorPosition(left, top);
                Console.Write(" 0%");

                int remaining = 8192;
                byte[] block = new byte[512];
                result = true;
                do
                {
                    usbDevice.m_ctrlEndPont.SetValue((ushort)address);
                    // The read sits before the &&, so it is attempted even when result is already
                    // false. On the first failure the loop ends below, but only after that block,
                    // holding whatever the buffer then contains, has been written to the file.
                    result = usbDevice.DoControlRead(block, 512) && result;
                    Thread.Sleep(1);
                    address += 512;
                    output.Write(block, 0, 512);
                    remaining -= 512;
                    if (!result)
                    {
                        Console.WriteLine(" File transfer failed");
                        break;
                    }
                    Console.SetCursorPosition(left, top);
                    // The percentage uses the absolute address over 8192: from start address 0,
                    // the first block shows 512 × 100 / 8192 = 6% and the last 100%.
                    int percent = address * 100 / 8192;
                    Console.Write(string.Concat(" ", percent.ToString(), "%"));
                } while (remaining > 0);
                output.Dispose();
            }
            else
            {
                using FileStream input = new FileStream(FWFilePath, FileMode.Open, FileAccess.Read);
                Console.Write("...................progress writing EEPROM at");
                top = Console.CursorTop;
                left = Console.CursorLeft;
                Console.SetCursorPosition(left, top);
                Console.Write(" 0%");

                int length = (int)input.Length;
                // A file of 512 bytes or fewer goes out in one write at the current value, without
                // setting value again.
                if (length <= 512)
                {
                    byte[] data = new byte[length];
                    input.Read(data, 0, length);
                    result = usbDevice.DoControlWrite(data, (ushort)length);
                    Thread.Sleep(1);
                    if (!result)
                    {
                        Console.WriteLine(" File transfer failed");
                    }
                }
                else
                {
                    byte[] block = new byte[512];
                    result = true;
                    int baseAddress = address;
                    long total = length;
                    do
                    {
                        // Each block's address is the file position plus the start: a 1300-byte
                        // file at start 0 goes as 512 bytes at 0, 512 at 512 and 276 at 1024,
                        // showing 39%, 78% and 100%.
                        usbDevice.m_ctrlEndPont.SetValue((ushort)(input.Position + baseAddress));
                        int chunk = (int)(total - input.Position);
                        if (chunk > 512)
                        {
                            chunk = 512;
                        }
                        input.Read(block, 0, chunk);
                        result = usbDevice.DoControlWrite(block, (ushort)chunk) & result;
                        Thread.Sleep(1);
                        if (!result)
                        {
                            Console.WriteLine(" File transfer failed");
                            break;
                        }
                        Console.SetCursorPosition(left, top);
                        long percent = input.Position * 100L / total;
                        Console.Write(string.Concat(" ", percent.ToString(), "%"));
                    } while (input.Position < total);
                }
                input.Dispose();
            }

            // The cursor is read again so that OK or ERROR follows the last percentage on the same
            // line.
            top = Console.CursorTop;
            left = Console.CursorLeft;
            Console.SetCursorPosition(left, top);
            if (result)
            {
                Console.WriteLine(" OK");
            }
            else
            {
                Console.SetCursorPosition(left, top);
                Console.WriteLine(" ERROR");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("PerformCtlfileTransferFromIICfile() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return false;
        }
        return result;
    }

    /// <summary>
    /// Reads two bytes with request 0xFF into fwVerOut and prints them as major.minor. The array
    /// must have exactly two elements; otherwise no transfer is made and false is returned, though
    /// the endpoint fields have already been set. Both bytes are zeroed before the read.
    /// </summary>
    internal static bool VRGetUsbFwVersion(byte[] fwVerOut, WinusbDevice.CWinUsbDevice usbDevice)
    {
        usbDevice.m_ctrlEndPont.SetRequestCode(0xFF);
        usbDevice.m_ctrlEndPont.SetValue(0);
        usbDevice.m_ctrlEndPont.SetIndex(0);
        usbDevice.m_ctrlEndPont.SetDirection(1);
        if (fwVerOut != null && fwVerOut.Length == 2)
        {
            fwVerOut[0] = 0;
            fwVerOut[1] = 0;
            bool ok = usbDevice.DoControlRead(fwVerOut, (ushort)fwVerOut.Length);
            if (ok)
            {
                Console.WriteLine(string.Concat("Detected Firmware version.....................", fwVerOut[0].ToString(), ".", fwVerOut[1].ToString()));
            }
            return ok;
        }
        Console.WriteLine("Winusb Firmare version failed................");
        return false;
    }

    /// <summary>
    /// Sends one reset request and prints the single status byte the device returns, as two hex
    /// digits. Duo firmware takes request 0xE1, with the other firmware's request code 0xE3 in the
    /// high byte of index and 1 in value; other firmware takes request 0xE3 directly. Only the
    /// transfer result is returned; the status byte is not checked.
    /// </summary>
    internal static bool VRResetXilinx(WinusbDevice.CWinUsbDevice usbDevice, bool isFwDuo)
    {
        byte[] buffer = new byte[1];
        if (isFwDuo)
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(1);
            usbDevice.m_ctrlEndPont.SetIndex(0xE300);
            usbDevice.m_ctrlEndPont.SetDirection(1);
        }
        else
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE3);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0);
            usbDevice.m_ctrlEndPont.SetDirection(1);
        }
        buffer[0] = 0;
        bool ok = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
        if (ok)
        {
            Console.WriteLine(string.Concat("Reset Xilinx code............................\t0x", buffer[0].ToString("X02")));
        }
        return ok;
    }

    /// <summary>
    /// Reads the done flag. Duo firmware uses request 0xE1 with index 0xE500 and returns two bytes,
    /// the second of which is printed; other firmware uses request 0xE5 and returns one byte. As in
    /// VRResetXilinx, the duo form carries the plain request code in the high byte of index. Only
    /// the transfer result is returned, not the flag.
    /// </summary>
    internal static bool VRReadDoneXilinx(WinusbDevice.CWinUsbDevice usbDevice, bool isFwDuo)
    {
        bool ok;
        if (isFwDuo)
        {
            byte[] buffer = new byte[2];
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0xE500);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            buffer[0] = 0;
            buffer[1] = 0;
            ok = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
            if (ok)
            {
                Console.WriteLine(string.Concat("Done Xilinx flag.............................\t0x", buffer[1].ToString("X02")));
            }
        }
        else
        {
            byte[] buffer = new byte[1];
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE5);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            buffer[0] = 0;
            ok = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
            if (ok)
            {
                Console.WriteLine(string.Concat("Done Xilinx flag.............................\t0x", buffer[0].ToString("X02")));
            }
        }
        return ok;
    }

    /// <summary>
    /// Reads the 32-byte serial field at EEPROM address 0x4000 (request 0xA2, index 0x151) and
    /// prints it. The bytes are decoded even after a failed read but printed only on success.
    /// Console.Write adds no newline, and zero padding in the field is printed as '\0' characters.
    /// </summary>
    internal static bool VRReadEEPROMserialNumber(WinusbDevice.CWinUsbDevice usbDevice)
    {
        bool ok = false;
        byte[] buffer = new byte[32];
        try
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetValue(0x4000);
            usbDevice.m_ctrlEndPont.SetIndex(0x151);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, buffer.Length);
            ok = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
            string serial = CliArrayToStringConversion(buffer);
            if (ok)
            {
                Console.Write(string.Concat("EEPROM serial number.........................\t", serial));
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRReadEEPROMserialNumber() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Does the same 32-byte read as VRReadEEPROMserialNumber and returns the decoded text instead
    /// of printing it, or null if the read fails or throws. Trailing zero bytes remain in the
    /// string, so it equals the bare serial text only after '\0' is trimmed.
    /// </summary>
    internal static string VRgetEEPROMserialNumber(WinusbDevice.CWinUsbDevice usbDevice)
    {
        byte[] buffer = new byte[32];
        try
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetValue(0x4000);
            usbDevice.m_ctrlEndPont.SetIndex(0x151);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, buffer.Length);
            bool ok = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
            string serial = CliArrayToStringConversion(buffer);
            return ok ? serial : null;
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRReadEEPROMserialNumber() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return null;
        }
    }

    /// <summary>
    /// Reads the 8 bytes at EEPROM address 0x4020 and prints them as two Int32 offsets in the
    /// machine's byte order, bytes 0–3 first, then 4–7. On a little-endian machine the bytes E8 03
    /// 00 00 read as 1000. The values are converted even when the read fails but are printed only
    /// on success.
    /// </summary>
    internal static bool VRReadEEPROMfreqOffsets(WinusbDevice.CWinUsbDevice usbDevice)
    {
        bool ok = false;
        byte[] buffer = new byte[8];
        try
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetValue(0x4020);
            usbDevice.m_ctrlEndPont.SetIndex(0x151);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, buffer.Length);
            ok = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
            int firstOffset = BitConverter.ToInt32(buffer, 0);
            int secondOffset = BitConverter.ToInt32(buffer, 4);
            if (ok)
            {
                Console.WriteLine("EEPROM frequency offset reading done...............................");
                Console.WriteLine(string.Concat("\tEEPROM frequency offset n°1............................. ", firstOffset.ToString()));
                Console.WriteLine(string.Concat("\tEEPROM frequency offset n°2............................. ", secondOffset.ToString()));
            }
            else
            {
                Console.WriteLine("EEPROM frequency offset reading failed.............................");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRReadEEPROMfreqOffsets() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Reads the 78-byte parameter block from EEPROM address 0x4000 and prints it as hex. Each
    /// transfer moves at most 64 bytes, so the block arrives as 64 bytes at 0x4000 and 14 at
    /// 0x4040. Since 0x4000 + 78 = 0x404E, the block covers the serial at 0x4000, the offsets at
    /// 0x4020 and the hardware version at 0x404C. Each piece is copied before its result is
    /// checked; the first failure stops the loop and skips the final read.
    /// </summary>
    internal static bool VRReadEEPROMAllParams(WinusbDevice.CWinUsbDevice usbDevice)
    {
        bool ok = false;
        byte[] all = new byte[78];
        byte[] block = new byte[64];
        ushort address = 0x4000;
        int offset = 0;
        int remaining = all.Length;
        try
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetIndex(0x151);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(all, 0, all.Length);
            bool readFailed = false;
            // remaining > 64 rather than >= leaves a full 64-byte tail to the final read: 78 gives
            // one pass and a 14-byte tail, and 128 gives one pass and a 64-byte tail.
            while (remaining > block.Length)
            {
                usbDevice.m_ctrlEndPont.SetValue(address);
                ok = usbDevice.DoControlRead(block, (ushort)block.Length);
                Array.Copy(block, 0, all, offset, block.Length);
                if (!ok)
                {
                    readFailed = true;
                    break;
                }
                offset += block.Length;
                address = (ushort)(address + block.Length);
                remaining = all.Length - offset;
            }
            if (!readFailed)
            {
                usbDevice.m_ctrlEndPont.SetValue(address);
                // Only remaining bytes are requested, and just that many are copied out of the
                // 64-byte block.
                ok = usbDevice.DoControlRead(block, (ushort)remaining);
                Array.Copy(block, 0, all, offset, remaining);
            }

            if (ok)
            {
                Console.WriteLine("EEPROM read all params done.......................\t");
                offset = 0;
                remaining = all.Length;
                // Rows of 16 are printed while more than 16 bytes remain, and the rest goes on a
                // last row: 78 bytes print as four full rows and one row of 14.
                while (remaining > 16)
                {
                    Console.Write("\t....... ");
                    for (int column = 0; column < 16; column++)
                    {
                        Console.Write(string.Concat(" ", all[column + offset].ToString("X2")));
                    }
                    Console.WriteLine("");
                    offset += 16;
                    remaining = all.Length - offset;
                }
                Console.Write("\t....... ");
                for (int column = 0; column < remaining; column++)
                {
                    Console.Write(string.Concat(" ", all[column + offset].ToString("X2")));
                }
                Console.WriteLine("");
            }
            else
            {
                Console.WriteLine("EEPROM read all params failed.....................\t");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRReadEEPROMAllParams() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Reads 128 bytes from address 0 with index 0x155, instead of the 0x151 used for the parameter
    /// block, as two 64-byte reads at 0x0000 and 0x0040. On success all 128 bytes are decoded and
    /// printed as the serial text, then dumped as hex: seven full rows and a last row of 16,
    /// because the row loop runs only while more than 16 bytes remain.
    /// </summary>
    internal static bool VRReadEEPROMserialNumberPSLS2(WinusbDevice.CWinUsbDevice usbDevice)
    {
        bool ok = false;
        byte[] all = new byte[128];
        byte[] block = new byte[64];
        ushort address = 0;
        int offset = 0;
        int remaining = all.Length;
        try
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetIndex(0x155);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(all, 0, all.Length);
            bool readFailed = false;
            while (remaining > block.Length)
            {
                usbDevice.m_ctrlEndPont.SetValue(address);
                ok = usbDevice.DoControlRead(block, (ushort)block.Length);
                Array.Copy(block, 0, all, offset, block.Length);
                if (!ok)
                {
                    readFailed = true;
                    break;
                }
                offset += block.Length;
                address = (ushort)(address + block.Length);
                remaining = all.Length - offset;
            }
            if (!readFailed)
            {
                usbDevice.m_ctrlEndPont.SetValue(address);
                ok = usbDevice.DoControlRead(block, (ushort)remaining);
                Array.Copy(block, 0, all, offset, remaining);
            }

            if (ok)
            {
                string serial = CliArrayToStringConversion(all);
                Console.Write("PSLS2 EEPROM serial number read OK at address 0x0000..............\t");
                Console.Write(string.Concat("\t\tSerial number: ", serial, "\n"));
                Console.WriteLine("PSLS2 EEPROM read all OK.................................\t");
                offset = 0;
                remaining = all.Length;
                while (remaining > 16)
                {
                    Console.Write("\t....... ");
                    for (int column = 0; column < 16; column++)
                    {
                        Console.Write(string.Concat(" ", all[column + offset].ToString("X2")));
                    }
                    Console.WriteLine("");
                    offset += 16;
                    remaining = all.Length - offset;
                }
                Console.Write("\t....... ");
                for (int column = 0; column < remaining; column++)
                {
                    Console.Write(string.Concat(" ", all[column + offset].ToString("X2")));
                }
                Console.WriteLine("");
            }
            else
            {
                Console.WriteLine("PSLS2 EEPROM read all failed.....................\t");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRReadEEPROMAllParams() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return false;
        }
        return ok;
    }

    // Derives the EEPROM write-unlock key from the stored serial number
    internal static byte[] WrEepromKeyCalc(WinusbDevice.CWinUsbDevice device)
    {
        byte[] key = null;
        byte[] serial = new byte[32];
        try
        {
            device.m_ctrlEndPont.SetRequestCode(0xA2);
            device.m_ctrlEndPont.SetValue(0x4000);
            device.m_ctrlEndPont.SetIndex(0x151);
            if (!device.DoControlRead(serial, (ushort)serial.Length))
            {
                return null;
            }
            key = new byte[32];
            byte carry = 0;
            for (int index = 0; index < key.Length; index++)
            {
                // The first byte has no carry coming in, so it is used exactly as read.
                if (index == 0)
                {
                    carry = serial[0];
                }
                else
                {
                    carry = (byte)((serial[index] & 0xFE) | carry);
                }
                byte bit = (byte)(carry & 1);
                byte value = bit;
                carry = (byte)(carry >> 1);
                // Each pass XORs the next bit of carry into the running bit and places the result
                // at position shift, so value becomes the prefix parity of the byte.
                for (byte shift = 1; shift < 8; shift++)
                {
                    bit = (byte)((carry & 1) ^ bit);
                    value = (byte)((bit << shift) | value);
                    carry = (byte)(carry >> 1);
                }
                if (index < key.Length - 1)
                {
                    // Bit 0 of the next serial byte is XORed with bit 7 of this key byte, which is
                    // the parity of every bit so far; the else branch above then keeps the other
                    // seven bits of that next byte.
                    carry = (byte)((serial[index + 1] ^ (value >> 7)) & 1);
                }
                key[index] = value;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("WrEepromKeyCalc() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return null;
        }
        return key;
    }

    /// <summary>
    /// Sends the 32-byte key from WrEepromKeyCalc with request 0xE6, value 0x4000 and index 0x151,
    /// and returns the write result. If the key cannot be computed, nothing is sent. The key read
    /// leaves request 0xA2 on the endpoint, so the request code has to be set again here.
    /// </summary>
    internal static bool UnlockEepromForWrite(WinusbDevice.CWinUsbDevice device)
    {
        byte[] key = WrEepromKeyCalc(device);
        if (key == null)
        {
            Console.WriteLine("In UnlockEepromForWrite(): WrEepromKeyCalc() failed.....................");
            return false;
        }
        device.m_ctrlEndPont.SetRequestCode(0xE6);
        device.m_ctrlEndPont.SetValue(0x4000);
        device.m_ctrlEndPont.SetIndex(0x151);
        return device.DoControlWrite(key, (ushort)key.Length);
    }

    /// <summary>
    /// Sends one byte, 0xAA, where UnlockEepromForWrite sends the 32-byte key, with the same
    /// request 0xE6, value and index. The write methods call it after their write, and a failed
    /// lock makes them return false.
    /// </summary>
    internal static bool LockEepromForWrite(WinusbDevice.CWinUsbDevice device)
    {
        byte[] lockValue = new byte[1];
        lockValue[0] = 0xAA;
        device.m_ctrlEndPont.SetRequestCode(0xE6);
        device.m_ctrlEndPont.SetValue(0x4000);
        device.m_ctrlEndPont.SetIndex(0x151);
        return device.DoControlWrite(lockValue, (ushort)lockValue.Length);
    }

    /// <summary>
    /// Reads flag.Length bytes with request 0xE7. The caller picks the size; DebugEepromState uses
    /// three.
    /// </summary>
    internal static bool GetEepromStateForWrite(WinusbDevice.CWinUsbDevice device, byte[] flag)
    {
        device.m_ctrlEndPont.SetRequestCode(0xE7);
        device.m_ctrlEndPont.SetValue(0);
        device.m_ctrlEndPont.SetIndex(0);
        return device.DoControlRead(flag, (ushort)flag.Length);
    }

    /// <summary>
    /// Accepts only a three-element array, clears it, fills it through GetEepromStateForWrite and
    /// prints each byte under its label: unlock status, chip select in hex, and address width (0
    /// for one address byte, 1 for two). Null or a wrong length returns false without a transfer.
    /// </summary>
    internal static bool DebugEepromState(WinusbDevice.CWinUsbDevice usbDevice, byte[] ctrlFlags)
    {
        if (ctrlFlags == null)
        {
            return false;
        }
        if (ctrlFlags.Length != 3)
        {
            return false;
        }
        Array.Clear(ctrlFlags, 0, 3);
        Console.WriteLine("\tDebug: key-locked eeprom write");
        if (!GetEepromStateForWrite(usbDevice, ctrlFlags))
        {
            Console.WriteLine("\tError getting eeprom state flag");
            return false;
        }
        Console.WriteLine(string.Concat("\tUnLocked status => ", ctrlFlags[0].ToString(), "\n\tEeprom chip select => 0x", ctrlFlags[1].ToString("x2")));
        Console.WriteLine(string.Concat("\tAddress byte for eeprom (0 for 1 byte, 1 for 2 bytes)=> ", ctrlFlags[2].ToString()));
        return true;
    }

    /// <summary>
    /// Overwrites the 78-byte parameter block at 0x4000 with zeros, the same range
    /// VRReadEEPROMAllParams reads, as 64 bytes at 0x4000 and 14 at 0x4040. It relocks afterwards
    /// only if this call unlocked, and a failed relock turns a successful write into false.
    /// </summary>
    internal static bool VRWriteEEPROMreset(WinusbDevice.CWinUsbDevice usbDevice, byte[] fwVersion, string devString)
    {
        bool ok = false;
        bool unlocked = false;
        byte[] data = new byte[78];
        byte[] block = new byte[64];
        ushort address = 0x4000;
        int offset = 0;
        int remaining = data.Length;
        try
        {
            // FDMS1 with firmware 2.0 unlocks, FDMS1 with 1.x does not, and FDMDUO always does.
            // fwVersion must have at least one element. A null devString differs from "FDMS1", so
            // it also unlocks.
            if (fwVersion[0] > 1 || devString != "FDMS1")
            {
                unlocked = UnlockEepromForWrite(usbDevice);
                if (!unlocked)
                {
                    Console.WriteLine("\tError unlocking eeprom");
                    return false;
                }
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetIndex(0x151);
            // The unlock left request 0xE6 on the endpoint, so request and index are set again
            // before the data writes.
            usbDevice.m_ctrlEndPont.SetDirection(0);
            Array.Clear(data, 0, data.Length);
            bool writeFailed = false;
            while (remaining > block.Length)
            {
                // data is all zeros, so every block sent is zeros; offset only tracks how much is
                // left.
                Array.Copy(data, offset, block, 0, block.Length);
                usbDevice.m_ctrlEndPont.SetValue(address);
                ok = usbDevice.DoControlWrite(block, (ushort)block.Length);
                if (!ok)
                {
                    writeFailed = true;
                    break;
                }
                offset += block.Length;
                address = (ushort)(address + block.Length);
                remaining = data.Length - offset;
            }
            if (!writeFailed)
            {
                Array.Copy(data, offset, block, 0, remaining);
                usbDevice.m_ctrlEndPont.SetValue(address);
                // The tail is 14 bytes, sent at 0x4040.
                ok = usbDevice.DoControlWrite(block, (ushort)remaining);
            }
            if (ok)
            {
                Console.WriteLine("EEPROM reset done...........................\t");
            }
            else
            {
                Console.WriteLine("EEPROM reset failed.........................\t");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRWriteEEPROMreset() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            // After an exception the EEPROM is relocked only if this call unlocked it, and false
            // is returned whatever the lock result.
            if (unlocked && !LockEepromForWrite(usbDevice))
            {
                Console.WriteLine("\tError locking eeprom");
            }
            return false;
        }
        if (unlocked && !LockEepromForWrite(usbDevice))
        {
            Console.WriteLine("\tError locking eeprom");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Reads a serial number line from the console and writes it as the 32-byte field at 0x4000,
    /// zero-padded. Each character is cast to a byte, so only the low eight bits of its code are
    /// kept: "SN-01" becomes 53 4E 2D 30 31 followed by 27 zeros. A line longer than 32 characters,
    /// or end of input, throws inside the try, so nothing is written and the EEPROM is relocked.
    /// </summary>
    internal static bool VRWriteEEPROMserialNumberFromConsole(WinusbDevice.CWinUsbDevice usbDevice, byte[] fwVersion, string devString)
    {
        bool ok = false;
        bool unlocked = false;
        byte[] serial = new byte[32];
        try
        {
            if (fwVersion[0] > 1 || devString != "FDMS1")
            {
                unlocked = UnlockEepromForWrite(usbDevice);
                if (!unlocked)
                {
                    Console.WriteLine("\tError unlocking eeprom");
                    return false;
                }
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetValue(0x4000);
            usbDevice.m_ctrlEndPont.SetIndex(0x151);
            usbDevice.m_ctrlEndPont.SetDirection(0);
            Array.Clear(serial, 0, serial.Length);
            Console.WriteLine("Insert EEPROM serial number.................\t");
            Console.Write("\t");
            string text = Console.ReadLine();
            for (int index = 0; index < text.Length; index++)
            {
                serial[index] = (byte)text[index];
            }
            ok = usbDevice.DoControlWrite(serial, (ushort)serial.Length);
            if (ok)
            {
                Console.WriteLine("EEPROM serial number writing done...........\t");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRWriteEEPROMserialNumberFromConsole() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            if (unlocked && !LockEepromForWrite(usbDevice))
            {
                Console.WriteLine("\tError locking eeprom");
            }
            return false;
        }
        if (unlocked && !LockEepromForWrite(usbDevice))
        {
            Console.WriteLine("\tError locking eeprom");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Writes the serial field like VRWriteEEPROMserialNumberFromConsole, but uses sn when it is
    /// not empty and prompts only for an empty string. End of console input gives an empty serial,
    /// which writes 32 zero bytes. A null sn throws inside the try and is reported like any other
    /// failure.
    /// </summary>
    internal static bool VRWriteEEPROMserialNumber(WinusbDevice.CWinUsbDevice usbDevice, byte[] fwVersion, string sn, string devString)
    {
        bool ok = false;
        bool unlocked = false;
        byte[] serial = new byte[32];
        try
        {
            if (fwVersion[0] > 1 || devString != "FDMS1")
            {
                unlocked = UnlockEepromForWrite(usbDevice);
                if (!unlocked)
                {
                    Console.WriteLine("\tError unlocking eeprom");
                    return false;
                }
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetValue(0x4000);
            usbDevice.m_ctrlEndPont.SetIndex(0x151);
            usbDevice.m_ctrlEndPont.SetDirection(0);
            Array.Clear(serial, 0, serial.Length);
            if (sn.Length == 0)
            {
                Console.WriteLine("Insert EEPROM serial number.................\t");
                Console.Write("\t");
                sn = Console.ReadLine() ?? "";
            }
            for (int index = 0; index < sn.Length; index++)
            {
                serial[index] = (byte)sn[index];
            }
            ok = usbDevice.DoControlWrite(serial, (ushort)serial.Length);
            if (ok)
            {
                Console.WriteLine("EEPROM serial number writing done...........\t");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRWriteEEPROMserialNumber() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            if (unlocked && !LockEepromForWrite(usbDevice))
            {
                Console.WriteLine("\tError locking eeprom");
            }
            return false;
        }
        if (unlocked && !LockEepromForWrite(usbDevice))
        {
            Console.WriteLine("\tError locking eeprom");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Prompts for two decimal values from 0 to 255 and writes them as major and minor to the two
    /// bytes at 0x404C, the last two bytes of the 78-byte parameter block. Input that is not a
    /// number in that range throws, so nothing is written and the EEPROM is relocked.
    /// </summary>
    internal static bool VRWriteEEPROMhwVersionFromConsole(WinusbDevice.CWinUsbDevice usbDevice, byte[] fwVersion, string devString)
    {
        bool ok = false;
        bool unlocked = false;
        byte[] version = new byte[2];
        try
        {
            if (fwVersion[0] > 1 || devString != "FDMS1")
            {
                unlocked = UnlockEepromForWrite(usbDevice);
                if (!unlocked)
                {
                    Console.WriteLine("\tError unlocking eeprom");
                    return false;
                }
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetValue(0x404C);
            usbDevice.m_ctrlEndPont.SetIndex(0x151);
            usbDevice.m_ctrlEndPont.SetDirection(0);
            Array.Clear(version, 0, version.Length);
            Console.WriteLine("Insert EEPROM hw major version.................\t");
            Console.Write("\t");
            // Convert.ToByte parses decimal text, so "12" stores 0x0C.
            version[0] = Convert.ToByte(Console.ReadLine());
            Console.WriteLine("Insert EEPROM hw minor version.................\t");
            Console.Write("\t");
            version[1] = Convert.ToByte(Console.ReadLine());
            ok = usbDevice.DoControlWrite(version, (ushort)version.Length);
            if (ok)
            {
                Console.WriteLine("EEPROM hw version writing done...........\t");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRWriteEEPROMhwVersionFromConsole() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            if (unlocked && !LockEepromForWrite(usbDevice))
            {
                Console.WriteLine("\tError locking eeprom");
            }
            return false;
        }
        if (unlocked && !LockEepromForWrite(usbDevice))
        {
            Console.WriteLine("\tError locking eeprom");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Writes the hardware version at 0x404C, taken from hwV when it has exactly three characters
    /// and from console input otherwise, as in VRWriteEEPROMhwVersionFromConsole.
    /// </summary>
    internal static bool VRWriteEEPROMhwVersion(WinusbDevice.CWinUsbDevice usbDevice, byte[] fwVersion, string hwV, string devString)
    {
        bool ok = false;
        bool unlocked = false;
        byte[] version = new byte[2];
        try
        {
            if (fwVersion[0] > 1 || devString != "FDMS1")
            {
                unlocked = UnlockEepromForWrite(usbDevice);
                if (!unlocked)
                {
                    Console.WriteLine("\tError unlocking eeprom");
                    return false;
                }
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetValue(0x404C);
            usbDevice.m_ctrlEndPont.SetIndex(0x151);
            usbDevice.m_ctrlEndPont.SetDirection(0);
            Array.Clear(version, 0, version.Length);
            if (hwV.Length == 3)
            {
                // Only characters 0 and 2 are used, each reduced to its low four bits: "1.2" gives
                // 1 and 2, because '1' is 0x31 and 0x31 & 15 = 1. The middle character is ignored.
                // A two-digit part such as "10.2" has four characters and falls through to the
                // prompts.
                version[0] = (byte)(Convert.ToByte(hwV[0]) & 15);
                version[1] = (byte)(Convert.ToByte(hwV[2]) & 15);
            }
            else
            {
                Console.WriteLine("Insert EEPROM hw major version.................\t");
                Console.Write("\t");
                version[0] = Convert.ToByte(Console.ReadLine());
                Console.WriteLine("Insert EEPROM hw minor version.................\t");
                Console.Write("\t");
                version[1] = Convert.ToByte(Console.ReadLine());
            }
            ok = usbDevice.DoControlWrite(version, (ushort)version.Length);
            if (ok)
            {
                Console.WriteLine("EEPROM hw version writing done...........\t");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRWriteEEPROMhwVersion() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            if (unlocked && !LockEepromForWrite(usbDevice))
            {
                Console.WriteLine("\tError locking eeprom");
            }
            return false;
        }
        if (unlocked && !LockEepromForWrite(usbDevice))
        {
            Console.WriteLine("\tError locking eeprom");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Writes the two frequency offsets that VRReadEEPROMfreqOffsets reads: two Int32 values in the
    /// machine's byte order, 8 bytes at 0x4020 in one transfer. Non-numeric input, or a value
    /// outside Int32, throws. The catch relocks the EEPROM and nothing is written.
    /// </summary>
    internal static bool VRWriteEEPROMfreqOffsets(WinusbDevice.CWinUsbDevice usbDevice, byte[] fwVersion, string devString)
    {
        bool ok = false;
        bool unlocked = false;
        byte[] offsets = new byte[8];
        try
        {
            if (fwVersion[0] > 1 || devString != "FDMS1")
            {
                unlocked = UnlockEepromForWrite(usbDevice);
                if (!unlocked)
                {
                    Console.WriteLine("\tError unlocking eeprom");
                    return false;
                }
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetValue(0x4020);
            usbDevice.m_ctrlEndPont.SetIndex(0x151);
            usbDevice.m_ctrlEndPont.SetDirection(0);
            Array.Clear(offsets, 0, offsets.Length);
            Console.WriteLine("Insert EEPROM frequency offset n°1.................\t");
            Console.Write("\t");
            // Convert.ToInt32 parses decimal text; on a little-endian machine 1000 becomes E8 03
            // 00 00 in bytes 0–3.
            BitConverter.GetBytes(Convert.ToInt32(Console.ReadLine())).CopyTo(offsets, 0);
            Console.WriteLine("Insert EEPROM frequency offset n°2.................\t");
            Console.Write("\t");
            BitConverter.GetBytes(Convert.ToInt32(Console.ReadLine())).CopyTo(offsets, 4);
            ok = usbDevice.DoControlWrite(offsets, (ushort)offsets.Length);
            if (ok)
            {
                Console.WriteLine("EEPROM frequency offset writing done...........\t");
            }
            else
            {
                Console.WriteLine("EEPROM frequency offset writing failed.........\t");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRWriteEEPROMfreqOffsets() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            if (unlocked && !LockEepromForWrite(usbDevice))
            {
                Console.WriteLine("\tError locking eeprom");
            }
            return false;
        }
        if (unlocked && !LockEepromForWrite(usbDevice))
        {
            Console.WriteLine("\tError locking eeprom");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Writes 128 bytes at address 0 with index 0x155: the fixed text "PSLS2_1_1" in the first nine
    /// bytes and zeros after it. The prompt is printed, but nothing is read from the console. The
    /// unlock and relock follow the other EEPROM writes, with the key sent at index 0x151.
    /// </summary>
    internal static bool VRWriteEEPROMserialNumberPSLS2(WinusbDevice.CWinUsbDevice usbDevice, byte[] fwVersion, string devString)
    {
        bool ok = false;
        bool unlocked = false;
        byte[] data = new byte[128];
        byte[] block = new byte[64];
        ushort address = 0;
        int remaining = data.Length;
        try
        {
            if (fwVersion[0] > 1 || devString != "FDMS1")
            {
                unlocked = UnlockEepromForWrite(usbDevice);
                if (!unlocked)
                {
                    Console.WriteLine("\tError unlocking eeprom");
                    return false;
                }
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xA2);
            usbDevice.m_ctrlEndPont.SetIndex(0x155);
            usbDevice.m_ctrlEndPont.SetDirection(0);
            Array.Clear(data, 0, data.Length);
            string serial = "PSLS2_1_1";
            Console.WriteLine("Insert PSLS2 EEPROM serial number............................");
            for (int index = 0; index < serial.Length; index++)
            {
                data[index] = (byte)serial[index];
            }

            int offset = 0;
            bool writeFailed = false;
            // The 128 bytes go as 64 at 0x0000 and then the remaining 64 at 0x0040, since the loop
            // stops once remaining is no longer above 64.
            while (remaining > block.Length)
            {
                usbDevice.m_ctrlEndPont.SetValue(address);
                Array.Copy(data, offset, block, 0, block.Length);
                ok = usbDevice.DoControlWrite(block, (ushort)block.Length);
                if (!ok)
                {
                    writeFailed = true;
                    break;
                }
                offset += block.Length;
                address = (ushort)(address + block.Length);
                remaining = data.Length - offset;
            }
            if (!writeFailed)
            {
                usbDevice.m_ctrlEndPont.SetValue(address);
                Array.Copy(data, offset, block, 0, remaining);
                ok = usbDevice.DoControlWrite(block, (ushort)remaining);
            }
            if (ok)
            {
                Console.WriteLine("PSLS2 EEPROM serial number write OK at address 0x0000.........");
                Console.WriteLine(string.Concat("\tSerial number: ", serial, "\n"));
            }
            else
            {
                Console.WriteLine("PSLS2 EEPROM serial number write failed ..................");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRWriteEEPROMserialNumberPSLS2() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            if (unlocked && !LockEepromForWrite(usbDevice))
            {
                Console.WriteLine("\tError locking eeprom");
            }
            return false;
        }
        if (unlocked && !LockEepromForWrite(usbDevice))
        {
            Console.WriteLine("\tError locking eeprom");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Sends a file to the FPGA loader in 64-byte control writes, with one 0xFF byte appended after
    /// the file's bytes. The file is read twice: once byte by byte to count its length, then again
    /// into an array one byte longer. Each transfer carries its own length in value, 64 for full
    /// blocks and the remainder for the last one. A 1000-byte file becomes 1001 bytes, sent as 15
    /// blocks of 64 and one of 41.
    /// </summary>
    internal static bool VRProgramXilinxFPGA(string FWFilePath, WinusbDevice.CWinUsbDevice usbDevice, bool isFwDuo)
    {
        FileStream stream = new FileStream(FWFilePath, FileMode.Open, FileAccess.Read);
        BinaryReader reader = new BinaryReader(stream);
        int fileLength = 0;
        byte[] block = new byte[64];
        int count = 0;
        bool ok = false;
        try
        {
            byte[] chunk;
            do
            {
                // ReadBytes(1) returns an empty array at end of file, which ends the counting
                // pass.
                chunk = reader.ReadBytes(1);
                fileLength += chunk.Length;
            } while (chunk.Length > 0);
            reader.Close();
            stream.Close();

            Console.Write("Loading xil prog file........................");
            stream = new FileStream(FWFilePath, FileMode.Open, FileAccess.Read);
            reader = new BinaryReader(stream);
            byte[] image = new byte[fileLength + 1];
            for (int index = 0; index < fileLength; index++)
            {
                chunk = reader.ReadBytes(1);
                for (int k = 0; k < chunk.Length; k++)
                {
                    image[count] = chunk[k];
                    count++;
                }
            }
            // A count that differs from the first pass, for example because the file changed in
            // between, prints ERROR and returns false without any transfer.
            if (count != fileLength)
            {
                Console.WriteLine("ERROR");
            }
            else
            {
                // The appended byte fills the extra element the array was allocated with;
                // fileLength grows by one so that the block split and the final check include it.
                image[count] = 255;
                fileLength++;
                Console.WriteLine("OK");
                Console.WriteLine("Program Xilinx Fpga..........................");
                Console.WriteLine("........................progress writing FPGA");
                ushort tail = (ushort)(fileLength % 64);
                int blockCount = fileLength / 64;
                int position = 0;
                // Duo firmware takes request 0xE1 with the other firmware's request code 0xE4 in
                // the high byte of index, as in VRResetXilinx and VRReadDoneXilinx.
                if (isFwDuo)
                {
                    usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
                    usbDevice.m_ctrlEndPont.SetIndex(0xE400);
                }
                else
                {
                    usbDevice.m_ctrlEndPont.SetRequestCode(0xE4);
                    usbDevice.m_ctrlEndPont.SetIndex(0);
                }
                // value holds the length of each transfer: 64 here, changed to the tail length
                // before the last one.
                usbDevice.m_ctrlEndPont.SetValue((ushort)block.Length);
                usbDevice.m_ctrlEndPont.SetDirection(0);
                for (int blockIndex = 0; blockIndex < blockCount; blockIndex++)
                {
                    Array.Copy(image, position, block, 0, block.Length);
                    ok = usbDevice.DoControlWrite(block, (ushort)block.Length);
                    if (!ok)
                    {
                        Console.WriteLine("...........................error writing FPGA");
                        // Returning here still closes the reader through the finally block.
                        return false;
                    }
                    position += block.Length;
                }
                if (tail != 0)
                {
                    usbDevice.m_ctrlEndPont.SetValue(tail);
                    Array.Copy(image, position, block, 0, tail);
                    ok = usbDevice.DoControlWrite(block, tail);
                    position += tail;
                }
                // ok is the result of the last write made, and the position check confirms that
                // blocks plus tail covered every byte, including the appended 0xFF.
                if (!ok)
                {
                    Console.WriteLine("...........................error writing FPGA");
                }
                else if (position != fileLength)
                {
                    Console.WriteLine("...........................error writing FPGA");
                }
                else
                {
                    ok = true;
                    Console.WriteLine(".............................end writing FPGA");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("VRProgramXilinxFPGA() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return false;
        }
        finally
        {
            // reader wraps the second stream, the first pair having been closed after counting, so
            // closing reader here releases the file on every path; if the counting pass throws, it
            // is the first reader that is closed.
            reader.Close();
        }
        return ok;
    }

    /// <summary>
    /// Fills fwVerOut with the fixed pair 4, 9 without any USB transfer, in the two-byte major,
    /// minor form VRGetUsbFwVersion reads from the device. A null or wrongly sized array returns
    /// false.
    /// </summary>
    internal static bool GetUsbFwVersionFromIIC_H(byte[] fwVerOut)
    {
        if (fwVerOut != null && fwVerOut.Length == 2)
        {
            fwVerOut[0] = Convert.ToByte(4);
            fwVerOut[1] = Convert.ToByte(9);
            return true;
        }
        Console.WriteLine("Winusb Firmare version failed................");
        return false;
    }

    /// <summary>
    /// Builds one vendor request from console input and moves its data in 64-byte pieces. The
    /// request byte, then value and index as low byte followed by high byte, are each typed as one
    /// hex byte: entering 34 and then 12 for value gives 0x1234. Direction 0 sends bytes from a
    /// text file chosen through GetByteFromTxtFile; any other direction reads the typed length and
    /// prints it 16 bytes per row. Each piece is a separate control transfer with the same setup
    /// fields, so 150 bytes make three transfers of 64, 64 and 22.
    /// </summary>
    internal static bool VRrequest(WinusbDevice.CWinUsbDevice usbDevice)
    {
        bool ok = false;
        bool failed = false;
        byte[] field = new byte[1];
        byte[] block = new byte[64];
        Console.WriteLine("Generic Vendor Request");
        Console.WriteLine("Insert Direction field (one hex byte value 0 or 1).................");
        Console.Write("\t");
        // This is parsed as a decimal number; for 0 and 1, decimal and hex agree.
        byte direction = Convert.ToByte(Console.ReadLine());
        Console.WriteLine("Insert SETUPDAT[1] field (one hex byte value)..................");
        Console.Write("\t");
        Array.Clear(field, 0, field.Length);
        // The field buffer is only one byte. Input that does not give exactly one hex byte makes
        // Hex2Bytes return other than 1, and the request is not sent.
        failed = Hex2Bytes(Console.ReadLine(), field) != 1;
        byte request = field[0];
        Console.WriteLine("Insert SETUPDAT[2] field (one hex byte value)..................");
        Console.Write("\t");
        failed |= Hex2Bytes(Console.ReadLine(), field) != 1;
        ushort value = field[0];
        Console.WriteLine("Insert SETUPDAT[3] field (one hex byte value)..................");
        Console.Write("\t");
        failed |= Hex2Bytes(Console.ReadLine(), field) != 1;
        value = (ushort)(field[0] << 8 | value);
        Console.WriteLine("Insert SETUPDAT[4] field (one hex byte value)..................");
        Console.Write("\t");
        failed |= Hex2Bytes(Console.ReadLine(), field) != 1;
        ushort index = field[0];
        Console.WriteLine("Insert SETUPDAT[5] field (one hex byte value)..................");
        Console.Write("\t");
        failed |= Hex2Bytes(Console.ReadLine(), field) != 1;
        index = (ushort)(field[0] << 8 | index);
        if (failed)
        {
            Console.WriteLine("VRrequest transfert failed.........................");
            return false;
        }
        usbDevice.m_ctrlEndPont.SetRequestCode(request);
        usbDevice.m_ctrlEndPont.SetValue(value);
        usbDevice.m_ctrlEndPont.SetIndex(index);
        usbDevice.m_ctrlEndPont.SetDirection(direction);

        // An empty payload sends nothing and ok stays false, so the request is reported as failed.
        if (direction == 0)
        {
            List<byte> payload = GetByteFromTxtFile();
            ushort length = (ushort)payload.Count;
            Array.Clear(block, 0, block.Length);
            int blockCount = length / block.Length;
            int tail = length % block.Length;
            int position = 0;
            for (int blockIndex = 0; blockIndex < blockCount; blockIndex++)
            {
                for (int k = 0; k < block.Length; k++)
                {
                    block[k] = payload[k + position];
                }
                ok = usbDevice.DoControlWrite(block, (ushort)block.Length);
                if (!ok)
                {
                    Console.WriteLine("...........................error sending VR payload");
                    failed = true;
                    break;
                }
                position += block.Length;
            }
            if (!failed && tail != 0)
            {
                for (int k = 0; k < tail; k++)
                {
                    block[k] = payload[k + position];
                }
                ok = usbDevice.DoControlWrite(block, (ushort)tail);
                if (!ok)
                {
                    Console.WriteLine("...........................error sending VR payload");
                }
            }
        }
        else
        {
            Console.WriteLine("Insert length field (one unsigend short value)..................");
            Console.Write("\t");
            // The length is decimal, from 0 to 65535. A length of 0 makes no transfer, and the
            // request is reported as failed.
            ushort length = Convert.ToUInt16(Console.ReadLine());
            byte[] received = new byte[length];
            Array.Clear(received, 0, received.Length);
            int blockCount = received.Length / block.Length;
            int tail = received.Length % block.Length;
            int position = 0;
            for (int blockIndex = 0; blockIndex < blockCount; blockIndex++)
            {
                ok = usbDevice.DoControlRead(block, (ushort)block.Length);
                if (!ok)
                {
                    Console.WriteLine("...........................error receiving VR payload");
                    failed = true;
                    break;
                }
                Array.Copy(block, 0, received, position, block.Length);
                position += block.Length;
            }
            if (!failed && tail != 0)
            {
                // The tail is copied before the result is checked, but after a failure the dump is
                // skipped.
                ok = usbDevice.DoControlRead(block, (ushort)tail);
                Array.Copy(block, 0, received, position, tail);
                if (!ok)
                {
                    Console.WriteLine("...........................error receiving VR payload");
                    failed = true;
                }
            }
            if (!failed)
            {
                Console.Write("........................................payload received");
                for (int k = 0; k < received.Length; k++)
                {
                    // A line break comes before every sixteenth byte, so the first byte starts a
                    // new line after the heading.
                    if (k % 16 == 0)
                    {
                        Console.WriteLine("");
                    }
                    Console.Write(string.Concat(" x", received[k].ToString("X2")));
                }
                Console.WriteLine("");
            }
        }

        if (ok)
        {
            Console.WriteLine("VRrequest transfert done...........................");
        }
        else
        {
            Console.WriteLine("VRrequest transfert failed.........................");
        }
        return ok;
    }

    internal static bool VRrequestFromTxtFile(WinusbDevice.CWinUsbDevice usbDevice)
    {
        bool ok = false;
        bool failed = false;
        List<byte> content = GetByteFromTxtFile();
        byte[] block = new byte[64];
        // Fewer than seven bytes cannot hold the header, so nothing is sent.
        if (content.Count < 7)
        {
            Console.WriteLine("...........................error VR header size");
            return false;
        }
        Console.WriteLine("Generic Vendor Request From txt file");
        Console.WriteLine("Direction field (one hex byte value 0 or 1).................");
        Console.Write("\t");
        byte direction = content[0];
        Console.WriteLine(direction.ToString());
        Console.WriteLine("SETUPDAT[1] field (one hex byte value)..................");
        Console.Write("\t");
        byte request = content[1];
        Console.WriteLine(request.ToString("X2"));
        Console.WriteLine("SETUPDAT[2] field (one hex byte value)..................");
        ushort value = content[2];
        Console.WriteLine("SETUPDAT[3] field (one hex byte value)..................");
        Console.Write("\t");
        value = (ushort)(content[3] << 8 | value);
        Console.WriteLine(value.ToString("X4"));
        Console.WriteLine("SETUPDAT[4] field (one hex byte value)..................");
        ushort index = content[4];
        Console.WriteLine("SETUPDAT[5] field (one hex byte value)..................");
        Console.Write("\t");
        index = (ushort)(content[5] << 8 | index);
        Console.WriteLine(index.ToString("X4"));
        Console.WriteLine("Length field (one unsigend short value)..................");
        Console.Write("\t");
        ushort length = content[6];
        Console.WriteLine(length.ToString());
        usbDevice.m_ctrlEndPont.SetRequestCode(request);
        usbDevice.m_ctrlEndPont.SetValue(value);
        usbDevice.m_ctrlEndPont.SetIndex(index);
        usbDevice.m_ctrlEndPont.SetDirection(direction);

        if (direction == 0)
        {
            Array.Clear(block, 0, block.Length);
            // length counts payload bytes only; for a write the file must contain at least 7 +
            // length bytes.
            int blockCount = length / block.Length;
            int tail = length % block.Length;
            // The payload starts after the seven header bytes.
            int position = 7;
            for (int blockIndex = 0; blockIndex < blockCount; blockIndex++)
            {
                for (int k = 0; k < block.Length; k++)
                {
                    block[k] = content[k + position];
                }
                ok = usbDevice.DoControlWrite(block, (ushort)block.Length);
                if (!ok)
                {
                    Console.WriteLine("...........................error sending VR payload");
                    failed = true;
                    break;
                }
                position += block.Length;
            }
            if (!failed && tail != 0)
            {
                for (int k = 0; k < tail; k++)
                {
                    block[k] = content[k + position];
                }
                ok = usbDevice.DoControlWrite(block, (ushort)tail);
                if (!ok)
                {
                    Console.WriteLine("...........................error sending VR payload");
                }
            }
        }
        else
        {
            byte[] received = new byte[length];
            Array.Clear(received, 0, received.Length);
            int blockCount = received.Length / block.Length;
            int tail = received.Length % block.Length;
            int position = 0;
            for (int blockIndex = 0; blockIndex < blockCount; blockIndex++)
            {
                ok = usbDevice.DoControlRead(block, (ushort)block.Length);
                if (!ok)
                {
                    Console.WriteLine("...........................error receiving VR payload");
                    failed = true;
                    break;
                }
                Array.Copy(block, 0, received, position, block.Length);
                position += block.Length;
            }
            if (!failed && tail != 0)
            {
                ok = usbDevice.DoControlRead(block, (ushort)tail);
                Array.Copy(block, 0, received, position, tail);
                if (!ok)
                {
                    Console.WriteLine("...........................error receiving VR payload");
                    failed = true;
                }
            }
            if (!failed)
            {
                Console.Write("........................................payload received");
                for (int k = 0; k < received.Length; k++)
                {
                    if (k % 16 == 0)
                    {
                        Console.WriteLine("");
                    }
                    Console.Write(string.Concat(" x", received[k].ToString("X2")));
                }
                Console.WriteLine("");
            }
        }

        if (ok)
        {
            Console.WriteLine("VRrequest from txt file transfert done...........................");
        }
        else
        {
            Console.WriteLine("VRrequest from txt file transfert failed.........................");
        }
        return ok;
    }

    /// <summary>
    /// Maps a vendor ID and product ID to the device string used elsewhere, such as the "FDMS1" the
    /// EEPROM writes test. Vendor 0x1721 has three known product IDs. Vendor 0x04B4 is accepted
    /// only with product 0x8613, which yields a text saying the EEPROM is missing. Every other pair
    /// yields "EndMain". The first switch only prints which vendor was seen; for an unknown vendor
    /// it sets "EndMain", and the second stage leaves that in place.
    /// </summary>
    internal static string ELADdeviceCoding(ushort vidDevice, ushort pidDevice)
    {
        string device = null;
        switch (vidDevice)
        {
            case 0x04B4:
                Console.WriteLine("CYPRESS usb device selected");
                break;
            case 0x1721:
                Console.WriteLine("EVRIVEX usb device selected");
                break;
            default:
                Console.WriteLine("Unrecognised usb device");
                device = "EndMain";
                break;
        }

        if (vidDevice == 0x1721)
        {
            switch (pidDevice)
            {
                case 0x0610:
                    device = "FDMS1";
                    break;
                case 0x061A:
                    device = "FDMDUO";
                    break;
                case 0x061C:
                    device = "FDMS2_25";
                    break;
                default:
                    Console.WriteLine("Unrecognised EVRIVEX usb");
                    device = "EndMain";
                    break;
            }
        }
        else if (vidDevice == 0x04B4)
        {
            if (pidDevice == 0x8613)
            {
                device = "Cypress  EZ-USB FX2LP - EEPROM missing";
            }
            else
            {
                Console.WriteLine("Unrecognised usb device");
                device = "EndMain";
            }
        }
        return device;
    }

    /// <summary>
    /// Shows the menu for the product ID and returns the common command code chosen; the product
    /// IDs are those ELADdeviceCoding recognises. nCmds receives the size of the chosen menu. An
    /// unknown product leaves nCmds unchanged and returns 0, the code every menu here uses for
    /// exit.
    /// </summary>
    internal static unsafe int ConsoleCommandCoding(ushort pidDevice, int* nCmds, bool enDebug)
    {
        int command = 0;
        switch (pidDevice)
        {
            case 0x0610:
                command = ConsoleCommandCodingForFDMS1(nCmds, enDebug);
                break;
            case 0x061A:
                command = ConsoleCommandCodingForFDMDUO(nCmds, enDebug);
                break;
            case 0x061C:
                command = ConsoleCommandCodingForFDMS2(nCmds, enDebug);
                break;
            default:
                Console.WriteLine("ConsoleCommandCoding() uncoded device");
                break;
        }
        return command;
    }

    /// <summary>
    /// Shows a three-item menu and returns -1 on unreadable input, 0 for exit, 1 for firmware
    /// update, and 8 for reading configuration, so option 2 gets the same code as command 8 in the
    /// device menus. An out-of-range number prompts again, but text that is not a number throws,
    /// ends the loop and gives -1.
    /// </summary>
    internal static unsafe int ConsoleCommandCodingForFwUpdate(int* nCmds)
    {
        int command = -1;
        bool error = false;
        *nCmds = 3;
        Console.WriteLine("");
        int last = *nCmds - 1;
        Console.WriteLine(string.Concat("Insert command from 0 to " + last.ToString(), " to do: "));
        Console.WriteLine("\t Command 0: exit");
        Console.WriteLine("\t Command 1: firmware update");
        Console.WriteLine("\t Command 2: read all configuration values");
        try
        {
            do
            {
                Console.Write("\t");
                command = Convert.ToInt32(Console.ReadLine());
                if (command < 0 || command >= *nCmds)
                {
                    Console.WriteLine("\tError: Command value out of range");
                }
            } while (command < 0 || command >= *nCmds);
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("ConsoleCommandCoding() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            error = true;
        }

        if (error)
        {
            Console.WriteLine("Error coding sw operation. Insert correct code.");
            command = -1;
        }
        else if (command == 2)
        {
            command = 8;
        }
        return command;
    }

    /// <summary>
    /// Offers 11 commands, or 14 with debug enabled, and writes the count to nCommands. Items 0–10
    /// keep their numbers. The debug items 11–13 become 12–14, so manual vendor request, unlock and
    /// lock get the same codes as on FDMDUO and FDMS2, where item 11 is a device-specific command.
    /// As in the other menus, an out-of-range number prompts again and a non-number returns -1.
    /// </summary>
    internal static unsafe int ConsoleCommandCodingForFDMS1(int* nCommands, bool enableDebug)
    {
        int command = -1;
        bool error = false;
        *nCommands = 11;
        if (enableDebug)
        {
            *nCommands = 14;
        }
        Console.WriteLine("");
        int last = *nCommands - 1;
        Console.WriteLine(string.Concat("Insert command from 0 to " + last.ToString(), " to do: "));
        Console.WriteLine("\t Command 0: exit");
        Console.WriteLine("\t Command 1: firmware update");
        Console.WriteLine("\t Command 2: firmware loading RAM");
        Console.WriteLine("\t Command 3: reset all EEPROM data field");
        Console.WriteLine("\t Command 4: write serial number");
        Console.WriteLine("\t Command 5: write hardware version");
        Console.WriteLine("\t Command 6: write frequency offsets");
        Console.WriteLine("\t Command 7: write level offsets");
        Console.WriteLine("\t Command 8: read all configuration values");
        Console.WriteLine("\t Command 9: read EEPROM data field in bytes");
        Console.WriteLine("\t Command 10: manual xilinx programming");
        if (enableDebug)
        {
            Console.WriteLine("\t Command 11: manual vendor request transfer");
            Console.WriteLine("\t Command 12: manual unlock eeprom writing");
            Console.WriteLine("\t Command 13: manual lock eeprom writing");
        }
        try
        {
            do
            {
                Console.Write("\t");
                command = Convert.ToInt32(Console.ReadLine());
                if (command < 0 || command >= *nCommands)
                {
                    Console.WriteLine("\tError: Command value out of range");
                }
            } while (command < 0 || command >= *nCommands);
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("ConsoleCommandCoding() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            error = true;
        }

        if (error)
        {
            Console.WriteLine("Error coding sw operation. Insert correct code.");
            command = -1;
        }
        else
        {
            // map the device menu onto the common command codes
            switch (command)
            {
                case 11:
                    command = 12;
                    break;
                case 12:
                    command = 13;
                    break;
                case 13:
                    command = 14;
                    break;
            }
        }
        return command;
    }

    /// <summary>
    /// Offers 12 commands, or 21 with debug. Items 0–10 and 12–14 keep their numbers, and the rest
    /// move to common codes: 11 becomes 15, 15–17 become 16–18, and 18–20 become 22–24. The FDMDUO
    /// item 11 therefore does not collide with code 11, which FDMS2 uses for its own test item.
    /// </summary>
    internal static unsafe int ConsoleCommandCodingForFDMDUO(int* nCommands, bool enableDebug)
    {
        int command = -1;
        bool error = false;
        *nCommands = 12;
        if (enableDebug)
        {
            *nCommands = 21;
        }
        Console.WriteLine("");
        int last = *nCommands - 1;
        Console.WriteLine(string.Concat("Insert command from 0 to " + last.ToString(), " to do: "));
        Console.WriteLine("\t Command 0: exit");
        Console.WriteLine("\t Command 1: firmware update");
        Console.WriteLine("\t Command 2: firmware loading RAM");
        Console.WriteLine("\t Command 3: reset all EEPROM data field");
        Console.WriteLine("\t Command 4: write serial number");
        Console.WriteLine("\t Command 5: write hardware version");
        Console.WriteLine("\t Command 6: write frequency offsets");
        Console.WriteLine("\t Command 7: write level offsets");
        Console.WriteLine("\t Command 8: read all configuration values");
        Console.WriteLine("\t Command 9: read EEPROM data field in bytes");
        Console.WriteLine("\t Command 10: manual xilinx programming");
        Console.WriteLine("\t Command 11: M25PE16 program on FDMDUO");
        if (enableDebug)
        {
            Console.WriteLine("\t Command 12: manual vendor request transfer");
            Console.WriteLine("\t Command 13: manual unlock eeprom writing");
            Console.WriteLine("\t Command 14: manual lock eeprom writing");
            Console.WriteLine("\t Command 15: M25PE16 read Identification");
            Console.WriteLine("\t Command 16: M25PE16 Read operation: Mem -> File RdM25PE16.dat");
            Console.WriteLine("\t Command 17: M25PE16 Write operation: .bin File copied in WrM25PE16.dat -> Mem");
            Console.WriteLine("\t Command 18: test Xilinx ID unlock");
            Console.WriteLine("\t Command 19: test Xilinx ID unlock (with encryption)");
            Console.WriteLine("\t Command 20: test Xilinx ID unlock (with encryption) 1");
        }
        try
        {
            do
            {
                Console.Write("\t");
                command = Convert.ToInt32(Console.ReadLine());
                if (command < 0 || command >= *nCommands)
                {
                    Console.WriteLine("\tError: Command value out of range");
                }
            } while (command < 0 || command >= *nCommands);
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("ConsoleCommandCoding() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            error = true;
        }

        if (error)
        {
            Console.WriteLine("Error coding sw operation. Insert correct code.");
            command = -1;
        }
        else
        {
            // map the device menu onto the common command codes
            switch (command)
            {
                case 11:
                    command = 15;
                    break;
                case 15:
                    command = 16;
                    break;
                case 16:
                    command = 17;
                    break;
                case 17:
                    command = 18;
                    break;
                case 18:
                    command = 22;
                    break;
                case 19:
                    command = 23;
                    break;
                case 20:
                    command = 24;
                    break;
            }
        }
        return command;
    }

    /// <summary>
    /// Offers 12 commands, or 15 with debug, and returns the entered number unchanged, since this
    /// menu's numbering already matches the common codes: 11 for the PSLS2 test and 12–14 for the
    /// debug items.
    /// </summary>
    internal static unsafe int ConsoleCommandCodingForFDMS2(int* nCommands, bool enableDebug)
    {
        int command = -1;
        bool error = false;
        *nCommands = 12;
        if (enableDebug)
        {
            *nCommands = 15;
        }
        Console.WriteLine("");
        int last = *nCommands - 1;
        Console.WriteLine(string.Concat("Insert command from 0 to " + last.ToString(), " to do: "));
        Console.WriteLine("\t Command 0: exit");
        Console.WriteLine("\t Command 1: firmware update");
        Console.WriteLine("\t Command 2: firmware loading RAM");
        Console.WriteLine("\t Command 3: reset all EEPROM data field");
        Console.WriteLine("\t Command 4: write serial number");
        Console.WriteLine("\t Command 5: write hardware version");
        Console.WriteLine("\t Command 6: write frequency offsets");
        Console.WriteLine("\t Command 7: write level offsets");
        Console.WriteLine("\t Command 8: read all configuration values");
        Console.WriteLine("\t Command 9: read EEPROM data field in bytes");
        Console.WriteLine("\t Command 10: manual xilinx programming");
        Console.WriteLine("\t Command 11: PSLS2 TEST");
        if (enableDebug)
        {
            Console.WriteLine("\t Command 12: manual vendor request transfer");
            Console.WriteLine("\t Command 13: manual unlock eeprom writing");
            Console.WriteLine("\t Command 14: manual lock eeprom writing");
        }
        try
        {
            do
            {
                Console.Write("\t");
                command = Convert.ToInt32(Console.ReadLine());
                if (command < 0 || command >= *nCommands)
                {
                    Console.WriteLine("\tError: Command value out of range");
                }
            } while (command < 0 || command >= *nCommands);
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("ConsoleCommandCoding() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            error = true;
        }

        if (error)
        {
            Console.WriteLine("Error coding sw operation. Insert correct code.");
            command = -1;
        }
        return command;
    }

    /// <summary>
    /// Lets the user pick a text file through SelectFile and returns one byte per data line. Empty
    /// lines and lines starting with ';' are skipped; every other line goes through Hex2Bytes into
    /// a one-byte buffer, and that byte is added. A line "A2" adds 0xA2. A line with more than two
    /// hex digits makes Hex2Bytes print an exception, but its first byte is still added. An empty
    /// file name from SelectFile, or an exception while reading, gives an empty list.
    /// </summary>
    internal static List<byte> GetByteFromTxtFile()
    {
        string filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*|";
        string title = "Select file to setup a vendor request paylod";
        string fileName = SelectFile(filter, title);
        byte[] value = new byte[1];
        List<byte> bytes = new List<byte>();
        if (fileName == "")
        {
            Console.WriteLine("txt File selected in null");
            return bytes;
        }
        Console.WriteLine(string.Concat("Selected txt file: ", fileName));
        Console.WriteLine("Loading file.............................");
        using (StreamReader reader = new StreamReader(fileName))
        {
            try
            {
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine();
                    if (line != "" && line.Substring(0, 1) != ";")
                    {
                        Hex2Bytes(line, value);
                        bytes.Add(value[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("");
                Console.WriteLine("GetByteFromTxtFile => Exception: {0}", ex.Message);
                Console.WriteLine("");
                bytes = new List<byte>();
            }
        }
        return bytes;
    }

    /// <summary>
    /// Converts a hex string, with or without a 0x prefix and in any case, by reversing the digits
    /// and adding each digit times the next power of 16. "0x1A" becomes "1a", reversed "a1", giving
    /// 10 × 1 + 1 × 16 = 26. A character outside 0–9 and a–f has index -1, which Convert.ToUInt32
    /// rejects with an exception. The prefix is removed only when more text follows it, so "0x"
    /// alone is parsed as digits and throws.
    /// </summary>
    internal static uint HexToInt(string hexString)
    {
        string digits = "0123456789abcdef";
        string text = hexString.ToLower();
        if (text.Length > 2 && text.Substring(0, 2).Equals("0x"))
        {
            text = text.Substring(2, text.Length - 2);
        }
        string reversed = "";
        int length = text.Length;
        for (int index = length - 1; index >= 0; index--)
        {
            reversed = reversed + text[index];
        }
        uint result = 0u;
        uint weight = 1u;
        for (int index = 0; index < length; index++)
        {
            // IndexOf gives the digit's value because digits lists the sixteen characters in
            // order.
            uint digit = Convert.ToUInt32(digits.IndexOf(reversed[index]));
            result += digit * weight;
            weight *= 16u;
        }
        return result;
    }

    /// <summary>
    /// Works like HexToInt with the same rules, but for 64 bits; sixteen digits fill the whole
    /// ulong, which is what XilinxIDencryption passes.
    /// </summary>
    internal static ulong HexToLong(string hexString)
    {
        string digits = "0123456789abcdef";
        string text = hexString.ToLower();
        if (text.Length > 2 && text.Substring(0, 2).Equals("0x"))
        {
            text = text.Substring(2, text.Length - 2);
        }
        string reversed = "";
        int length = text.Length;
        for (int index = length - 1; index >= 0; index--)
        {
            reversed = reversed + text[index];
        }
        ulong result = 0ul;
        ulong weight = 1ul;
        for (int index = 0; index < length; index++)
        {
            ulong digit = Convert.ToUInt64(digits.IndexOf(reversed[index]));
            result += digit * weight;
            weight *= 16ul;
        }
        return result;
    }

    /// <summary>
    /// Copies the data records of a hex record list into fwBuf by address and reports the span they
    /// cover. fwBuf must hold at least 16384 bytes, and bytes no record covers stay 0xFF. fwOff
    /// receives the lowest record address and fwLen the highest end address, not a byte count:
    /// records at 0x0100 (16 bytes) and 0x0200 (8 bytes) give fwOff 0x0100 and fwLen 0x0208. With
    /// no data records, fwOff stays 16384 and fwLen 0. rawList is edited in place, and malformed
    /// hex throws out of this method.
    /// </summary>
    internal static unsafe bool ParseHexData(List<string> rawList, byte[] fwBuf, ushort* fwLen, ushort* fwOff)
    {
        // keep data records only
        for (int index = rawList.Count - 1; index >= 0; index--)
        {
            string record = rawList[index];
            if (record.Length > 0 && HexToInt(record.Substring(7, 2)) != 0u)
            {
                rawList.RemoveAt(index);
            }
        }

        *fwLen = 0;
        *fwOff = 16384;
        for (int index = 0; index < 16384; index++)
        {
            // 0xFF marks the bytes that no record sets.
            fwBuf[index] = 255;
        }

        for (int index = 0; index < rawList.Count; index++)
        {
            string record = rawList[index];
            int commentPos = record.IndexOf("//");
            if (commentPos > -1)
            {
                record = record.Substring(0, commentPos - 1);
            }
            if (record.Length > 0)
            {
                ushort address = (ushort)HexToInt(record.Substring(3, 4));
                // A record starting at 16384 or higher ends the method with false, leaving fwBuf
                // partly filled.
                if (address >= 16384)
                {
                    return false;
                }
                if (address < *fwOff)
                {
                    *fwOff = address;
                }
                int hexLength = (int)HexToInt(record.Substring(1, 2)) << 1;
                string data = record.Substring(9, hexLength);
                int count = hexLength / 2;
                for (int k = 0; k < count; k++)
                {
                    // Each byte lands at its absolute address; the buffer is not offset by fwOff.
                    fwBuf[address] = (byte)HexToInt(data.Substring(k << 1, 2));
                    address++;
                }
                // After the copy, address is one past the record's last byte, so fwLen tracks the
                // highest end.
                if (address > *fwLen)
                {
                    *fwLen = address;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Reads every line of the file and hands the list to ParseHexData. A missing file, a read
    /// error or an exception from parsing returns false.
    /// </summary>
    internal static unsafe bool ParseHexFile(string FWFilePath, byte[] fwBuf, ushort* fwLen, ushort* fwOff)
    {
        try
        {
            if (!File.Exists(FWFilePath))
            {
                return false;
            }
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(FWFilePath))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            return ParseHexData(lines, fwBuf, fwLen, fwOff);
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("ParseHexFile() => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return false;
        }
    }

    /// <summary>
    /// Dumps 1 MiB of the memory reached through request 0xED to FWFilePath + "RdM25PE16.dat", so
    /// FWFilePath must end with a path separator, as GetFilePathFromString returns it. After the
    /// enable request (value 0x2000, index 0x55AA), it selects each of 16 segments with value
    /// 0x1000 and the segment number in index. It then reads each segment as 1024 reads of 64
    /// bytes, with value 0x0303 and the offset in index: 16 × 1024 × 64 = 1,048,576 bytes. The
    /// first failed request stops both loops, and bytes read so far stay in the file.
    /// </summary>
    internal static bool TestReadM25PE16(WinusbDevice.CWinUsbDevice usbDevice, string FWFilePath)
    {
        byte[] buffer = new byte[64];
        if (FWFilePath == null)
        {
            return false;
        }
        using BinaryWriter writer = new BinaryWriter(new FileStream(string.Concat(FWFilePath, "RdM25PE16.dat"), FileMode.Create));
        Console.WriteLine("TestReadM25PE16");
        Console.WriteLine("Read to File RdM25PE16.dat");
        Console.WriteLine("Enable mem");
        Array.Clear(buffer, 0, buffer.Length);
        // The two reply bytes are printed but not checked.
        bool ok = UsbVendRequest(usbDevice, 0xED, 0x2000, 0x55AA, ref buffer, 2, 1);
        if (ok)
        {
            Console.Write(string.Concat(" ", buffer[0].ToString("X2"), " ", buffer[1].ToString("X2")));
            for (int sector = 0; sector < 16 && ok; sector++)
            {
                Console.WriteLine("Wr addrh");
                Array.Clear(buffer, 0, buffer.Length);
                ok = UsbVendRequest(usbDevice, 0xED, 0x1000, (ushort)sector, ref buffer, 2, 1);
                if (!ok)
                {
                    break;
                }
                Console.Write("done...\t");
                Console.Write(string.Concat(" ", buffer[0].ToString("X2")));
                Console.WriteLine("");
                Console.WriteLine(string.Concat("Rd 0x10000 byte", sector.ToString("X6")));
                // offset steps by 64 from 0 to 0xFFC0, so it always fits the 16-bit index.
                for (int offset = 0; offset < 65536; offset += 64)
                {
                    Array.Clear(buffer, 0, buffer.Length);
                    ok = UsbVendRequest(usbDevice, 0xED, 0x0303, (ushort)offset, ref buffer, (ushort)buffer.Length, 1);
                    if (!ok)
                    {
                        break;
                    }
                    writer.Write(buffer);
                    Console.WriteLine(string.Concat(" ", offset.ToString("X6")));
                }
            }
        }
        if (ok)
        {
            writer.Close();
            Console.WriteLine("OK");
        }
        else
        {
            Console.WriteLine("/////////////////////////////////////  FAIL");
        }
        return ok;
    }

    /// <summary>
    /// Builds the 1 MiB image that TestWriteM25PE16 programs: the input file's bytes first, then
    /// 0xFF up to 1,048,576 bytes, written out as WrM25PE16.dat. With idx 0 the input is chosen
    /// through SelectFile and the output goes to the current directory; otherwise both names are
    /// formed by appending to FWFilePath. An input longer than 1 MiB throws while copying, and
    /// false is returned.
    /// </summary>
    internal static bool FormatFileToWriteM25PE16(ushort idx, string FWFilePath, string inFileName)
    {
        byte[] image = new byte[1048576];
        string filter = "bin Files (*.bin)|*.bin|All Files (*.*)|*.*|";
        string title = "Select bin file to write into memory";
        if (FWFilePath == null)
        {
            return false;
        }
        string inputName;
        if (idx == 0)
        {
            inputName = SelectFile(filter, title);
        }
        else
        {
            inputName = string.Concat(FWFilePath, inFileName);
        }
        using (FileStream input = new FileStream(inputName, FileMode.Open, FileAccess.Read))
        {
            for (int index = 0; index < image.Length; index++)
            {
                image[index] = 255;
            }
            try
            {
                int remaining = (int)input.Length;
                int index = 0;
                while (remaining > 0)
                {
                    image[index] = (byte)input.ReadByte();
                    remaining--;
                    index++;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("");
                Console.WriteLine("Error in FormatFileToWriteM25PE16(). Exception: {0}", ex.Message);
                Console.WriteLine("");
                return false;
            }
        }

        string outputName;
        if (idx == 0)
        {
            outputName = "WrM25PE16.dat";
        }
        else
        {
            outputName = string.Concat(FWFilePath, "WrM25PE16.dat");
        }
        using (FileStream output = new FileStream(outputName, FileMode.Create))
        {
            try
            {
                for (int index = 0; index < image.Length; index++)
                {
                    output.WriteByte(image[index]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("");
                Console.WriteLine("Error in FormatFileToWriteM25PE16(). Exception: {0}", ex.Message);
                Console.WriteLine("");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Erases the memory and programs it from FWFilePath + "WrM25PE16.dat" in 256-byte pages,
    /// following the sequence the console labels show: enable, status, write enable, bulk erase,
    /// then for each page write enable, status, high address and four 64-byte data transfers.
    /// Status reads use value 0x0005 and one byte. Any failed request stops the sequence, prints
    /// FAIL and returns false. The file is read 64 bytes at a time from its start, so it must hold
    /// the full 1 MiB image FormatFileToWriteM25PE16 produces.
    /// </summary>
    internal static bool TestWriteM25PE16(WinusbDevice.CWinUsbDevice usbDevice, string FWFilePath)
    {
        byte[] buffer = new byte[64];
        byte[] data = new byte[64];
        if (FWFilePath == null)
        {
            return false;
        }
        string fileName = string.Concat(FWFilePath, "WrM25PE16.dat");
        Console.WriteLine("TestWriteM25PE16");
        Console.WriteLine("Enable mem");
        Array.Clear(buffer, 0, buffer.Length);
        bool ok = UsbVendRequest(usbDevice, 0xED, 0x2000, 0x55AA, ref buffer, 2, 1);
        if (ok)
        {
            Console.Write(string.Concat(" ", buffer[0].ToString("X2"), " ", buffer[1].ToString("X2")));
            Console.WriteLine("Read Status");
            Array.Clear(buffer, 0, buffer.Length);
            ok = UsbVendRequest(usbDevice, 0xED, 0x0005, 0, ref buffer, 1, 1);
        }
        if (ok)
        {
            Console.WriteLine(string.Concat(" ", buffer[0].ToString("X2")));
            Console.WriteLine("Write enable");
            Array.Clear(buffer, 0, buffer.Length);
            ok = UsbVendRequest(usbDevice, 0xED, 0x0406, 1, ref buffer, 1, 0);
        }
        if (ok)
        {
            Console.WriteLine("Read Status");
            Array.Clear(buffer, 0, buffer.Length);
            ok = UsbVendRequest(usbDevice, 0xED, 0x0005, 0, ref buffer, 1, 1);
        }
        if (ok)
        {
            Console.WriteLine(string.Concat(" ", buffer[0].ToString("X2")));
            Console.WriteLine("Bulk Erase");
            Array.Clear(buffer, 0, buffer.Length);
            ok = UsbVendRequest(usbDevice, 0xED, 0x04C7, 0, ref buffer, 1, 0);
        }
        if (ok)
        {
            // wait for the erase to finish
            for (int attempt = 0; attempt < 1000; attempt++)
            {
                Console.Write("Read Status");
                Array.Clear(buffer, 0, buffer.Length);
                ok = UsbVendRequest(usbDevice, 0xED, 0x0005, 0, ref buffer, 1, 1);
                if (!ok)
                {
                    break;
                }
                Console.WriteLine(string.Concat(" ", buffer[0].ToString("X2"), " ", attempt.ToString("X2")));
                // The erase wait ends when bit 7 of the status clears. If the bit is still set
                // after 1000 reads, one second apart, the loop just ends and programming starts
                // anyway.
                if ((buffer[0] & 128) == 0)
                {
                    break;
                }
                Thread.Sleep(1000);
            }
        }
        if (ok)
        {
            BinaryReader reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read));
            try
            {
                // 4096 pages of 256 bytes cover the 1 MiB image, and each page is read from the
                // file as four 64-byte pieces in order.
                for (int address = 0; address < 1048576 && ok; address += 256)
                {
                    Console.Write("Write enable");
                    Array.Clear(buffer, 0, buffer.Length);
                    ok = UsbVendRequest(usbDevice, 0xED, 0x0406, 0, ref buffer, 1, 0);
                    if (!ok)
                    {
                        break;
                    }
                    Console.WriteLine(" Read Status");
                    Array.Clear(buffer, 0, buffer.Length);
                    ok = UsbVendRequest(usbDevice, 0xED, 0x0005, 0, ref buffer, 1, 1);
                    if (!ok)
                    {
                        break;
                    }
                    Console.WriteLine(string.Concat(" ", buffer[0].ToString("X2")));
                    Console.Write(string.Concat("Write  ", address.ToString("X6")));
                    // The 24-bit address is split: address 0x12300 sends 0x01 with value 0x1000,
                    // and 0x2300 goes in the index of the data transfers. Pages never cross a 64
                    // KiB boundary, because 256 divides 65536.
                    ushort highAddress = (ushort)(address >> 16);
                    Array.Clear(buffer, 0, buffer.Length);
                    ok = UsbVendRequest(usbDevice, 0xED, 0x1000, highAddress, ref buffer, 2, 1);
                    if (!ok)
                    {
                        break;
                    }
                    ushort lowAddress = (ushort)address;
                    data = reader.ReadBytes(64);
                    // The four transfers differ only in the high byte of value, 1 for the first 64
                    // bytes, 2 for the middle two and 3 for the last, and all carry the same low
                    // address in index.
                    ok = UsbVendRequest(usbDevice, 0xED, 0x0102, lowAddress, ref data, 64, 0);
                    if (!ok)
                    {
                        break;
                    }
                    data = reader.ReadBytes(64);
                    ok = UsbVendRequest(usbDevice, 0xED, 0x0202, lowAddress, ref data, 64, 0);
                    if (!ok)
                    {
                        break;
                    }
                    data = reader.ReadBytes(64);
                    ok = UsbVendRequest(usbDevice, 0xED, 0x0202, lowAddress, ref data, 64, 0);
                    if (!ok)
                    {
                        break;
                    }
                    data = reader.ReadBytes(64);
                    ok = UsbVendRequest(usbDevice, 0xED, 0x0302, lowAddress, ref data, 64, 0);
                    if (!ok)
                    {
                        break;
                    }
                    // wait for the page program to finish
                    for (int attempt = 0; attempt < 1000; attempt++)
                    {
                        Console.Write("Read Status");
                        Array.Clear(buffer, 0, buffer.Length);
                        ok = UsbVendRequest(usbDevice, 0xED, 0x0005, 0, ref buffer, 1, 1);
                        if (!ok)
                        {
                            break;
                        }
                        Console.WriteLine(string.Concat(" ", buffer[0].ToString("X2"), " ", attempt.ToString("X2")));
                        if ((buffer[0] & 128) == 0)
                        {
                            break;
                        }
                        // The page wait polls every 10 ms, up to 1000 times, and goes on to the
                        // next page when bit 7 clears or the attempts run out.
                        Thread.Sleep(10);
                    }
                }
            }
            finally
            {
                reader.Close();
            }
            if (ok)
            {
                // After the last page the sequence ends with value 0x0404 and a final status read.
                Console.WriteLine("Write disaable");
                Array.Clear(buffer, 0, buffer.Length);
                ok = UsbVendRequest(usbDevice, 0xED, 0x0404, 0, ref buffer, 1, 0);
            }
            if (ok)
            {
                Console.WriteLine("Read Status");
                Array.Clear(buffer, 0, buffer.Length);
                ok = UsbVendRequest(usbDevice, 0xED, 0x0005, 0, ref buffer, 1, 1);
            }
            if (ok)
            {
                Console.WriteLine(string.Concat(" ", buffer[0].ToString("X2")));
            }
        }
        if (ok)
        {
            Console.WriteLine("OK");
        }
        else
        {
            Console.WriteLine("/////////////////////////////////////  FAIL");
        }
        return ok;
    }

    /// <summary>
    /// Sets all four setup fields and performs one transfer: a read of len bytes into data when dir
    /// is nonzero, or an OUT transfer of len bytes through DoControlOut when dir is 0. DoControlOut
    /// reports success as 0, while DoControlRead returns true. Only the low byte of request is
    /// used. data must hold at least len bytes; it is passed by ref but never replaced here.
    /// </summary>
    internal static bool UsbVendRequest(WinusbDevice.CWinUsbDevice usbDevice, ushort request, ushort value, ushort index, ref byte[] data, ushort len, ushort dir)
    {
        bool ok = false;
        try
        {
            usbDevice.m_ctrlEndPont.SetRequestCode((byte)request);
            usbDevice.m_ctrlEndPont.SetValue(value);
            usbDevice.m_ctrlEndPont.SetIndex(index);
            usbDevice.m_ctrlEndPont.SetDirection((byte)dir);
            if (dir != 0)
            {
                // Only the first len bytes are cleared; the rest of data keeps its contents.
                Array.Clear(data, 0, len);
                ok = usbDevice.DoControlRead(data, len);
            }
            else if (usbDevice.DoControlOut(data, len) == 0u)
            {
                ok = true;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("UsbVendRequest()  => Exception: {0}", ex.Message);
            Console.WriteLine("");
            return false;
        }
        return ok;
    }

    /// <summary>
    /// Sends the enable request, then reads five bytes with value 0x009F and prints them in hex.
    /// The return value reflects only the two transfers; the bytes are not compared with any
    /// expected ID.
    /// </summary>
    internal static bool TestM25PE16_read_Identification(WinusbDevice.CWinUsbDevice usbDevice)
    {
        byte[] buffer = new byte[32];
        Console.WriteLine("TestM25PE16");
        Console.WriteLine("Enable mem");
        Array.Clear(buffer, 0, buffer.Length);
        bool ok = UsbVendRequest(usbDevice, 0xED, 0x2000, 0x55AA, ref buffer, 2, 1);
        if (ok)
        {
            Console.Write(string.Concat(" ", buffer[0].ToString("X2"), " ", buffer[1].ToString("X2")));
            Console.WriteLine("Read_Identification");
            Array.Clear(buffer, 0, buffer.Length);
            ok = UsbVendRequest(usbDevice, 0xED, 0x009F, 0, ref buffer, 5, 1);
            if (ok)
            {
                Console.Write("done......\t");
                for (int index = 0; index < 5; index++)
                {
                    Console.Write(string.Concat(" ", buffer[index].ToString("X2")));
                }
                Console.WriteLine("");
            }
            Console.WriteLine("ID OK");
        }
        if (ok)
        {
            Console.WriteLine("OK");
        }
        else
        {
            Console.WriteLine("/////////////////////////////////////  FAIL");
        }
        return ok;
    }

    /// <summary>
    /// Compares RdM25PE16.dat and WrM25PE16.dat under filePath byte by byte and returns true only
    /// if their lengths match and no byte differs, stopping at the first difference. Files longer
    /// than 1 MiB push the buffer index out of range inside the try, so false is returned.
    /// </summary>
    internal static bool CompareDatFiles(string filePath)
    {
        byte[] readData = new byte[1048576];
        byte[] writtenData = new byte[1048576];
        string readName = string.Concat(filePath, "RdM25PE16.dat");
        string writtenName = string.Concat(filePath, "WrM25PE16.dat");
        using FileStream readFile = new FileStream(readName, FileMode.Open, FileAccess.Read);
        FileStream writtenFile = new FileStream(writtenName, FileMode.Open, FileAccess.Read);
        bool equal = true;
        try
        {
            if (readFile.Length != writtenFile.Length)
            {
                return false;
            }
            int remaining = (int)readFile.Length;
            int index = 0;
            while (remaining > 0)
            {
                readData[index] = (byte)readFile.ReadByte();
                writtenData[index] = (byte)writtenFile.ReadByte();
                if (readData[index] != writtenData[index])
                {
                    equal = false;
                    break;
                }
                remaining--;
                index++;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("Error in CompareDatFiles(). Exception: {0}", ex.Message);
            Console.WriteLine("");
            return false;
        }
        finally
        {
            readFile.Dispose();
            writtenFile.Dispose();
        }
        return equal;
    }

    /// <summary>
    /// Writes Idstring as one line to filePath + "fileIDtext.txt", replacing any existing file, and
    /// returns false only if the write throws. A null filePath returns false before any file is
    /// touched.
    /// </summary>
    internal static bool SalvaFileTempID(string Idstring, string filePath)
    {
        bool ok = true;
        if (filePath == null)
        {
            return false;
        }
        StreamWriter writer = new StreamWriter(string.Concat(filePath, "fileIDtext.txt"));
        try
        {
            writer.WriteLine(Idstring);
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("Error in SalvaFileTempID(). Exception: {0}", ex.Message);
            Console.WriteLine("");
            ok = false;
        }
        finally
        {
            writer.Close();
        }
        return ok;
    }

    /// <summary>
    /// Reads two 32-bit words with commands 6 and 7 and shifts each right by bitsCmd. It then moves
    /// the low three bits of the second word into the top of the first and returns both as 16 hex
    /// digits, second word first. Duo firmware sends the command in value with request 0xE1, index
    /// 0xE600 and one data byte, then reads five bytes with index 0xE700; other firmware sends
    /// request 0xF2, expects the echo 0xF2, then reads four bytes with request 0xFB. Any failed
    /// transfer or missing echo returns null.
    /// </summary>
    internal static string VRReadXilinxID(WinusbDevice.CWinUsbDevice usbDevice, bool isFwDuo, byte bitsCmd)
    {
        byte[] buffer = new byte[5];
        uint low = 0u;
        uint high = 0u;
        bool ok;
        Array.Clear(buffer, 0, 5);

        // first ID word
        if (isFwDuo)
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(6);
            usbDevice.m_ctrlEndPont.SetIndex(0xE600);
            usbDevice.m_ctrlEndPont.SetDirection(0);
            // The data byte is 0; the command travels in value.
            if (!usbDevice.DoControlWrite(buffer, 1))
            {
                return null;
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0xE700);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, buffer.Length);
            if (!usbDevice.DoControlRead(buffer, (ushort)buffer.Length))
            {
                return null;
            }
            // The command-6 exchange is repeated here, and only the repeated answer is assembled.
            Array.Clear(buffer, 0, buffer.Length);
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(6);
            usbDevice.m_ctrlEndPont.SetIndex(0xE600);
            usbDevice.m_ctrlEndPont.SetDirection(0);
            if (!usbDevice.DoControlWrite(buffer, 1))
            {
                return null;
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0xE700);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, buffer.Length);
            if (!usbDevice.DoControlRead(buffer, (ushort)buffer.Length))
            {
                return null;
            }
            // Bytes 1–4 form a big-endian word: 12 34 56 78 in bytes 1–4 gives 0x12345678, which
            // bitsCmd 3 turns into 0x02468ACF.
            for (int index = 1; index < buffer.Length - 1; index++)
            {
                low = (buffer[index] | low) << 8;
            }
            low = (buffer[buffer.Length - 1] | low) >> bitsCmd;
        }
        else
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xF2);
            usbDevice.m_ctrlEndPont.SetValue(6);
            usbDevice.m_ctrlEndPont.SetIndex(0);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            // Any reply byte other than the echo 0xF2 is treated as failure.
            if (!usbDevice.DoControlRead(buffer, 1) || buffer[0] != 0xF2)
            {
                return null;
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xFB);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, buffer.Length);
            if (!usbDevice.DoControlRead(buffer, 4))
            {
                return null;
            }
            Array.Clear(buffer, 0, buffer.Length);
            usbDevice.m_ctrlEndPont.SetRequestCode(0xF2);
            usbDevice.m_ctrlEndPont.SetValue(6);
            usbDevice.m_ctrlEndPont.SetIndex(0);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            if (!usbDevice.DoControlRead(buffer, 1) || buffer[0] != 0xF2)
            {
                return null;
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xFB);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, buffer.Length);
            if (!usbDevice.DoControlRead(buffer, 4))
            {
                return null;
            }
            // Here bytes 0–3 form the word, since buffer.Length - 2 is 3; byte 4 is not used.
            for (int index = 0; index < buffer.Length - 2; index++)
            {
                low = (buffer[index] | low) << 8;
            }
            low = (buffer[buffer.Length - 2] | low) >> bitsCmd;
        }
        Array.Clear(buffer, 0, buffer.Length);

        // second ID word
        if (isFwDuo)
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(7);
            usbDevice.m_ctrlEndPont.SetIndex(0xE600);
            usbDevice.m_ctrlEndPont.SetDirection(0);
            if (!usbDevice.DoControlWrite(buffer, 1))
            {
                return null;
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0xE700);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, buffer.Length);
            ok = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
            if (!ok)
            {
                return null;
            }
            for (int index = 1; index < buffer.Length - 1; index++)
            {
                high = (buffer[index] | high) << 8;
            }
            high = (buffer[buffer.Length - 1] | high) >> bitsCmd;
        }
        else
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xF2);
            usbDevice.m_ctrlEndPont.SetValue(7);
            usbDevice.m_ctrlEndPont.SetIndex(0);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            if (!usbDevice.DoControlRead(buffer, 1) || buffer[0] != 0xF2)
            {
                return null;
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xFB);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, 4);
            ok = usbDevice.DoControlRead(buffer, 4);
            if (!ok)
            {
                return null;
            }
            for (int index = 0; index < buffer.Length - 2; index++)
            {
                high = (buffer[index] | high) << 8;
            }
            high = (buffer[buffer.Length - 2] | high) >> bitsCmd;
        }
        // With bitsCmd 3, low 0x02468ACF and a raw second word 0x0000000D, high is 1 after its
        // first shift. Its low three bits move to bits 29–31 of low, giving 0x22468ACF, and high
        // shifted again becomes 0, so the ID is "0000000022468ACF".
        low |= (high & 7u) << (32 - bitsCmd);
        high >>= bitsCmd;

        string id = null;
        if (ok)
        {
            id = string.Concat(high.ToString("X08"), low.ToString("X08"));
            Console.WriteLine(string.Concat("ID Xilinx code............................\t0x", id));
        }
        return id;
    }

    /// <summary>
    /// Sends a 64-bit ID to the hardware as two 32-bit words in the layout VRWriteXilinxHw uses,
    /// with bitsCmd command bits at the bottom of each word. strID must give exactly eight bytes
    /// through Hex2Bytes, so sixteen hex digits (a seventeenth character is ignored); anything
    /// else, null or empty, returns false without a transfer. Bytes 4–7 form the low word and bytes
    /// 0–3 the high word, both big-endian. No comparison result is read back: the method returns
    /// whether both words were accepted.
    /// </summary>
    internal static bool VRCompareXilinxID(WinusbDevice.CWinUsbDevice usbDevice, bool isFwDuo, byte bitsCmd, byte bitsID, string strID)
    {
        int low = 0;
        int high = 0;
        int mask = (int)(float)Math.Pow(2d, bitsCmd) - 1;
        if (string.IsNullOrEmpty(strID))
        {
            return false;
        }
        byte[] idBytes = new byte[8];
        byte count = (byte)Hex2Bytes(strID, idBytes);
        int length = idBytes.Length;
        if (count != length)
        {
            return false;
        }
        count = (byte)(count >> 1);
        // count is halved to 4, so this loop takes bytes 4–6 and the next line adds byte 7.
        for (int index = count; index < length - 1; index++)
        {
            low = (idBytes[index] | low) << 8;
        }
        low |= idBytes[length - 1];
        // carry takes the top bitsCmd bits of low before low is shifted left by bitsCmd, so they
        // move into high instead of being lost. mask is 2^bitsCmd - 1, which is 7 for bitsCmd 3.
        int carry = (low >> (32 - bitsCmd)) & mask;
        low <<= bitsCmd;
        int last = count - 1;
        for (int index = 0; index < last; index++)
        {
            high = (idBytes[index] | high) << 8;
        }
        // high is the upper four bytes shifted left by twice bitsCmd, with carry just above its
        // bottom bitsCmd bits and 1 in bit 0. With bitsCmd 3 and strID "0000000022468ACF", low
        // becomes 0x12345678 with its bottom three bits 0, and high becomes 0x9: carry 1 shifted
        // to 0x8, plus 1.
        high = ((idBytes[last] | high) << (bitsCmd << 1)) | (carry << bitsCmd) | 1;

        byte[] buffer = new byte[1];
        bool ok;
        if (isFwDuo)
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue((ushort)low);
            // The 32-bit word is split across the setup packet and a one-byte data stage: low
            // 0x12345678 goes as value 0x5678, index 0xE634 and data byte 0x12.
            usbDevice.m_ctrlEndPont.SetIndex((ushort)((low >> 16) & 255 | 0xE600));
            usbDevice.m_ctrlEndPont.SetDirection(0);
            buffer[0] = (byte)(low >> 24);
            if (!usbDevice.DoControlWrite(buffer, (ushort)buffer.Length))
            {
                return false;
            }
            usbDevice.m_ctrlEndPont.SetValue((ushort)high);
            usbDevice.m_ctrlEndPont.SetIndex((ushort)((high >> 16) & 255 | 0xE600));
            buffer[0] = (byte)(high >> 24);
            ok = usbDevice.DoControlWrite(buffer, (ushort)buffer.Length);
            if (!ok)
            {
                return false;
            }
        }
        else
        {
            // On non-duo hardware the word travels entirely in value and index, and the device
            // answers with a one-byte echo. Any reply other than 0xF2 ends the method with false.
            usbDevice.m_ctrlEndPont.SetRequestCode(0xF2);
            usbDevice.m_ctrlEndPont.SetValue((ushort)low);
            usbDevice.m_ctrlEndPont.SetIndex((ushort)(low >> 16));
            usbDevice.m_ctrlEndPont.SetDirection(1);
            bool sent = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
            if (!sent || buffer[0] != 0xF2)
            {
                return false;
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xF2);
            usbDevice.m_ctrlEndPont.SetValue((ushort)high);
            usbDevice.m_ctrlEndPont.SetIndex((ushort)(high >> 16));
            usbDevice.m_ctrlEndPont.SetDirection(1);
            ok = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
            if (!ok || buffer[0] != 0xF2)
            {
                return false;
            }
        }
        if (ok)
        {
            Console.WriteLine(string.Concat("ID Xilinx txed............................\t0x", high.ToString("X08"), low.ToString("X08")));
        }
        return ok;
    }

    /// <summary>
    /// Reads one 32-bit hardware word for command cmd and stores it in *data only on success; on
    /// any failure *data is left untouched. Duo firmware sends cmd in value (request 0xE1, index
    /// 0xE600, one zero data byte) and reads five bytes at index 0xE700, using bytes 1–4. Other
    /// firmware sends request 0xF2 with cmd twice, each answered by the echo 0xF2, then reads four
    /// bytes with request 0xFB and uses bytes 0–3. Unlike VRReadXilinxID, this method does not
    /// shift the word by a command width.
    /// </summary>
    internal static unsafe bool VRReadXilinxHw(WinusbDevice.CWinUsbDevice usbDevice, bool isFwDuo, ushort cmd, uint* data)
    {
        byte[] buffer = new byte[5];
        bool ok;
        uint value = 0u;
        Array.Clear(buffer, 0, 5);
        if (isFwDuo)
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(cmd);
            usbDevice.m_ctrlEndPont.SetIndex(0xE600);
            usbDevice.m_ctrlEndPont.SetDirection(0);
            ok = usbDevice.DoControlWrite(buffer, 1);
            if (!ok)
            {
                return false;
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0xE700);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, buffer.Length);
            ok = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
            if (!ok)
            {
                return false;
            }
            // Bytes 1–4 are combined big-endian; byte 0 of the five-byte reply is not used.
            for (int index = 1; index < buffer.Length - 1; index++)
            {
                value = (buffer[index] | value) << 8;
            }
            value |= buffer[buffer.Length - 1];
        }
        else
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xF2);
            usbDevice.m_ctrlEndPont.SetValue(cmd);
            usbDevice.m_ctrlEndPont.SetIndex(0);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            ok = usbDevice.DoControlRead(buffer, 1);
            if (!ok || buffer[0] != 0xF2)
            {
                return false;
            }
            // The same request is sent a second time and must echo 0xF2 again before the data
            // read.
            ok = usbDevice.DoControlRead(buffer, 1);
            if (!ok || buffer[0] != 0xF2)
            {
                return false;
            }
            usbDevice.m_ctrlEndPont.SetRequestCode(0xFB);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            Array.Clear(buffer, 0, buffer.Length);
            ok = usbDevice.DoControlRead(buffer, 4);
            if (!ok)
            {
                return false;
            }
            for (int index = 0; index < buffer.Length - 2; index++)
            {
                value = (buffer[index] | value) << 8;
            }
            value |= buffer[buffer.Length - 2];
        }
        if (ok)
        {
            Console.WriteLine(string.Concat("Xilinx wr hw command ........................\t0x", cmd.ToString("X04")));
            Console.WriteLine(string.Concat("Xilinx rd hw data ...........................\t0x", value.ToString("X08")));
        }
        *data = value;
        return ok;
    }

    /// <summary>
    /// On duo firmware it reads three bytes with request 0xE1 and index 0xFD00 and takes the low
    /// four bits of byte 1 as the type: a byte 1 of 0x23 gives type 3. On other firmware no
    /// transfer is made, *type is set to 0 and true is returned. *type is written only when the
    /// method returns true.
    /// </summary>
    internal static unsafe bool VRReadDUOType(WinusbDevice.CWinUsbDevice usbDevice, bool isFwDuo, byte* type)
    {
        byte[] buffer = new byte[3];
        bool ok;
        byte duoType = 0;
        if (isFwDuo)
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue(0);
            usbDevice.m_ctrlEndPont.SetIndex(0xFD00);
            Array.Clear(buffer, 0, buffer.Length);
            usbDevice.m_ctrlEndPont.SetDirection(1);
            ok = usbDevice.DoControlRead(buffer, (ushort)buffer.Length);
            if (!ok)
            {
                return false;
            }
            duoType = (byte)(buffer[1] & 15);
        }
        else
        {
            ok = true;
        }
        *type = duoType;
        if (isFwDuo)
        {
            Console.WriteLine(string.Concat("FDM DUO type ....... ........................\t", duoType.ToString()));
        }
        else
        {
            Console.WriteLine("No FDM DUO device ............................");
        }
        return ok;
    }

    /// <summary>
    /// Shifts *data left by bitsCmd, puts cmd in the freed low bits and sends the 32-bit word. With
    /// data 5, bitsCmd 3 and cmd 2 the word is 0x2A. Duo firmware receives it as value 0x002A,
    /// index 0xE600 and data byte 0x00; other firmware receives value 0x002A and index 0x0000 and
    /// must answer 0xF2. cmd must fit in bitsCmd bits, since it is ORed in without masking, and
    /// data bits shifted past bit 31 are lost.
    /// </summary>
    internal static unsafe bool VRWriteXilinxHw(WinusbDevice.CWinUsbDevice usbDevice, bool isFwDuo, byte bitsCmd, ushort cmd, uint* data)
    {
        uint value = *data;
        byte[] buffer = new byte[1];
        Array.Clear(buffer, 0, 1);
        value = (value << bitsCmd) | cmd;
        bool ok;
        if (isFwDuo)
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xE1);
            usbDevice.m_ctrlEndPont.SetValue((ushort)value);
            usbDevice.m_ctrlEndPont.SetIndex((ushort)((value >> 16) & 255u | 0xE600u));
            usbDevice.m_ctrlEndPont.SetDirection(0);
            buffer[0] = (byte)(value >> 24);
            ok = usbDevice.DoControlWrite(buffer, (ushort)buffer.Length);
            if (!ok)
            {
                return false;
            }
        }
        else
        {
            usbDevice.m_ctrlEndPont.SetRequestCode(0xF2);
            usbDevice.m_ctrlEndPont.SetValue((ushort)value);
            usbDevice.m_ctrlEndPont.SetIndex((ushort)(value >> 16));
            usbDevice.m_ctrlEndPont.SetDirection(1);
            buffer[0] = 0;
            ok = usbDevice.DoControlRead(buffer, 1);
            if (!ok || buffer[0] != 0xF2)
            {
                return false;
            }
        }
        if (ok)
        {
            Console.WriteLine(string.Concat("Xilinx wr hw command ........................\t0x", cmd.ToString("X04")));
            Console.WriteLine(string.Concat("Xilinx wr hw data ...........................\t0x", value.ToString("X08")));
        }
        return ok;
    }

    /// <summary>
    /// Runs eight rounds on the 16-hex-digit ID. Each round XORs the value with the key value and
    /// then rotates the 64-bit result left by four bits, since (mixed &gt;&gt; 60) | (mixed
    /// &lt;&lt; 4) is a 4-bit rotate. Input of any other length, or null, prints an error and
    /// returns null. The result is always sixteen hex digits.
    /// </summary>
    internal static string XilinxIDencryption(string strID)
    {
        string key = "CHANGEME";
        if (strID != null && strID.Length == 16)
        {
            ulong value = HexToLong(strID);
            // Txt2Long packs the key's eight characters into the eight bytes of the ulong, first
            // character highest, after upper-casing.
            ulong keyValue = Txt2Long(key);
            for (int round = 0; round < 8; round++)
            {
                ulong mixed = keyValue ^ value;
                value = (mixed >> 60) | (mixed << 4);
            }
            return value.ToString("X16");
        }
        Console.WriteLine("\tError: Xilinx ID length must be 16 hex");
        return null;
    }

    /// <summary>
    /// Returns the text after the last backslash, or after the last slash if there is no backslash,
    /// or the whole string if there is neither. "C:\fw\a.bin" gives "a.bin". When both kinds appear
    /// the backslash wins, so "a\b/c.bin" gives "b/c.bin".
    /// </summary>
    internal static string GetFileNameFromString(string inString)
    {
        string name = inString;
        int position = inString.LastIndexOf("\\");
        if (position < 0)
        {
            position = inString.LastIndexOf("/");
        }
        if (position >= 0)
        {
            position++;
            name = inString.Substring(position, inString.Length - position);
        }
        return name;
    }

    /// <summary>
    /// Returns everything up to and including the separator GetFileNameFromString splits at, or ""
    /// when there is none: "C:\fw\a.bin" gives "C:\fw\". The trailing separator lets callers append
    /// a bare file name, as TestReadM25PE16 and CompareDatFiles do.
    /// </summary>
    internal static string GetFilePathFromString(string inString)
    {
        string path = "";
        int position = inString.LastIndexOf("\\");
        if (position < 0)
        {
            position = inString.LastIndexOf("/");
        }
        if (position >= 0)
        {
            path = inString.Substring(0, position + 1);
        }
        return path;
    }
}

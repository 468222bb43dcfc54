/*
 * Holds the field-name tables for the report forms as public static string arrays whose names
 * begin with "streb_", some one-dimensional and some rectangular two-dimensional. init finds those
 * tables by reflection and walks each one element by element, in row order. It turns every
 * non-empty name, the first time it appears in that table, into two XML strings: a format template
 * that lists the name as a DataItem, and a blank data document that gives the name the value "0"
 * as an attribute of MainData. Both strings are stored under the field name minus its first three
 * characters, such as "eb_jtetbj", in DictSHBFormat and DictSHBData. The tables exist as soon as
 * the class is used, but the two dictionaries stay empty until init has run, so init has to be
 * called before any code looks up a report code.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Alritia.Sylenex
{
    /// <summary>
    /// Fixed field-name tables for the report forms. In each two-dimensional table a row is one
    /// report line and a column is one slot on that line. Screens look the names up by row and
    /// column index, so inserting, removing or reordering a row or column changes which database
    /// column every later cell reads and writes. Keep such changes in step with the screens that
    /// use the table.
    /// </summary>
    public static class SHBFormat
    {
        //疾调|
        public static string[,] streb_jtetbj ={ { "glrs00", "glrs001", "glrs002", "glrs003", "glrs004", "glrs005", "glrs006" },//管理人数|&IT|
                                                  { "dqtjrs", "dqtjrs1", "dqtjrs2", "dqtjrs3", "dqtjrs4", "dqtjrs5", "dqtjrs6" },//本年统计人数|&IT|
                                                  { "ryets0", "ryets01", "ryets02", "ryets03", "ryets04", "ryets05", "ryets06" },//入院总数|&IT|
                                                  { "tjets0", "tjets01", "tjets02", "tjets03", "tjets04", "tjets05", "tjets06" },//本年统计总数|&IT|
                                                  { "jtzcs0", "jtzcs01", "jtzcs02", "jtzcs03", "jtzcs04", "jtzcs05", "jtzcs06" },//疾调专场数|&IT|
                                                  { "dtjscs", "dtjscs1", "dtjscs2", "dtjscs3", "dtjscs4", "dtjscs5", "dtjscs6" },//单独件讨场数|&IT|
                                                  { "nldm20", "nldm201", "nldm202", "nldm203", "nldm204", "nldm205", "nldm206" },//男督导总任务数|&IT|
                                                  { "nlgm20", "nlgm201", "nlgm202", "nlgm203", "nlgm204", "nlgm205", "nlgm206" },//男管理总任务数|&IT|
                                                  { "sgdm20", "sgdm201", "sgdm202", "sgdm203", "sgdm204", "sgdm205", "sgdm206" },//督导总任务数|&IT|
                                                  { "sggm20", "sggm201", "sggm202", "sggm203", "sggm204", "sggm205", "sggm206" },//管理总任务数|&IT|
                                                  { "scrs00", "scrs001", "scrs002", "scrs003", "scrs004", "scrs005", "scrs006" },//送厂人数|&IT|
                                                  { "tlssx0", "tlssx1", "tlssx2", "tlssx3", "tlssx4", "tlssx5", "tlssx6" },//退立上线件数|&IT|
                                                  { "scwtgs", "scwtgs1", "scwtgs2", "scwtgs3", "scwtgs4", "scwtgs5", "scwtgs6" },//送厂未提供数|&IT|
                                                  { "glbscs", "glbscs1", "glbscs2", "", "", "", "" },//滤泡送出数|0|



			{"glb001","glb0011","glb0012","","","","" },//文员送出数|&IT|
{"glb002","glb0021","glb0022","","","","" },//局部处理回复数|&IT|
{"","","","","","","" },
{"glbhfs","glbhfs1","glbhfs2","","","","" },//滤泡回复数|&IT|
{"pxscs0","pxscs01","pxscs02","pxscs03","pxscs04","pxscs05","pxscs06" },//排序送出数|&IT|
{"pxqd00","pxqd001","pxqd002","pxqd003","pxqd004","pxqd005","pxqd006" },//排序汽定数|&IT|
{"pxzd00","pxzd001","pxzd002","pxzd003","pxzd004","pxzd005","pxzd006" },//排序指点数|&IT|
{"pxzd01","pxzd011","pxzd012","pxzd013","pxzd014","pxzd015","pxzd016" },//排序重点数|&IT|
{"qcscs0","qcscs01","qcscs02","qcscs03","qcscs04","qcscs05","qcscs06" },//抗原送出数|&IT|
{"qcrs00","qcrs001","qcrs002","qcrs003","qcrs004","qcrs005","qcrs006" },//抗原提供数|&IT|
{"xqrs00","xqrs01","xqrs02","xqrs03","xqrs04","xqrs05","xqrs06" },//下切人数|&IT|
{"kbrs00","kbrs01","kbrs02","kbrs03","kbrs04","kbrs05","kbrs06" },//空标人数|&IT|
{"qcjzrs","qcjzrs1","qcjzrs2","qcjzrs3","qcjzrs4","qcjzrs5","qcjzrs6" },//抗原记账总数|&IT|
{"qcks00","qcks001","qcks002","qcks003","qcks004","qcks005","qcks006" },//抗原可收人数|&IT|
{"qcjzks","qcjzks1","qcjzks2","qcjzks3","qcjzks4","qcjzks5","qcjzks6" },//抗原记账可收数|&IT|
{"","","","","slscs04","slscs05","slscs06" },//送样送出数|&IT|
{"","","","","sldcs04","sldcs05","sldcs06" },//送样当出数|&IT|
{"","","","","rsrs04","rsrs05","rsrs06" },//入室人数|&IT|
{"","","","","jzrs04","jzrs05","jzrs06" }};//记账件数|&IT|

      //疾调流程|
      public static string[] streb_rytjqk ={
		"gzryzs",
		"tjzs00",
		"gy0000",
		"fjh000",
		"hnxpfb",
		"md0000",
		"lb0000",
		"jrzy00", 
                "dcxydy",
                "mjxydy",
		"gxy000",
		"xzb000",
		"tnb000",
		"lxzl00",
		"exzl00",
		"ygyx00",
		"myyc00",
		"ggyc00",
       // 体检情况|
		"qtjbmc1",//第一个其他疾病|
		"qtjbmc2",//第二个其他疾病|
		"qtjbrs1",//第一个其他疾病|
		"qtjbrs2"//第二个其他疾病|
};
        //怀疑是结核病|
        public static string[,] streb_bjryqk_2008 ={
                                                      {"stetn0","stetn01","stetn02","stetn03","stetn04","stetn05","stetn06" },
                                                      {"stetf0","stetf01","stetf02","stetf03","stetf04","stetf05","stetf06" }};
        //报禁人员|
        public static string[] streb_bjryqk_20081 ={"bjryzs",
                                                    "yxbk00",
                                                    "yxdz00",
                                                    "yxzz00",
                                                    "fybk00",
                                                    "fydz00",
                                                    "fyzz00",
                                                    "fygz00",
                                                    "fycz00",
                                                    "fyxx00",
                                                    "zrys00",
                                                    "fzrys0",
                                                    "zzys00",
                                                    "ys0000",
                                                    "ys0001",
                                                    "wzc000" };
        //有效阅读表|
        public static string[,] streb_ysetjb_2008 ={ {"ylys00","fbys00","bfys00","","","","" },
                                                     {"jlfb00","jlfb001","jlfb002","jlfb003","jlfb004","jlfb005","jlfb006" },
                                                     {"jlbf00","jlbf001","jlbf002","jlbf003","jlbf004","jlbf005","jlbf006" },
                                                     {"gyfb00","gyfb001","gyfb002","gyfb003","gyfb004","gyfb005","gyfb006" },
                                                     {"gybf00","gybf001","gybf002","gybf003","gybf004","gybf005","gybf006" },
                                                     {"ljfb00","ljfb001","ljfb002","ljfb003","ljfb004","ljfb005","ljfb006" },
                                                     {"ljbf00","ljbf001","ljbf002","ljbf003","ljbf004","ljbf005","ljbf006" },
                                                     {"xhrfb0","xhrfb01","xhrfb02","xhrfb03","xhrfb04","xhrfb05","xhrfb06" },
                                                     {"xhrbf0","xhrbf01","xhrbf02","xhrbf03","xhrbf04","xhrbf05","xhrbf06" },
                                                     {"mzfb00","mzfb001","mzfb002","mzfb003","mzfb004","mzfb005","mzfb006" },
                                                     {"mzbf00","mzbf001","mzbf002","mzbf003","mzbf004","mzbf005","mzbf006" },
                                                     {"qtfb00","qtfb001","qtfb002","qtfb003","qtfb004","qtfb005","qtfb006" },
                                                     {"qtbf00","qtbf001","qtbf002","qtbf003","qtbf004","qtbf005","qtbf006" },
                                                     {"syfb00","syfb001","syfb002","syfb003","syfb004","syfb005","syfb006" },
                                                     {"sybf00","sybf001","sybf002","sybf003","sybf004","sybf005","sybf006" },
                                                     {"jmyfb0","jmyfb01","jmyfb02","jmyfb03","jmyfb04","jmyfb05","jmyfb06" },
                                                     {"jmybf0","jmybf01","jmybf02","jmybf03","jmybf04","jmybf05","jmybf06" },
                                                     {"szkfb0","szkfb01","szkfb02","szkfb03","szkfb04","szkfb05","szkfb06" },
                                                     {"szkbf0","szkbf01","szkbf02","szkbf03","szkbf04","szkbf05","szkbf06" },
                                                     {"sdfb00","sdfb001","sdfb002","sdfb003","sdfb004","sdfb005","sdfb006" },
                                                     {"sdbf00","sdbf001","sdbf002","sdbf003","sdbf004","sdbf005","sdbf006" }};
        //疾调案卷统计|
        public static string[,] streb_ettzjcnb_2009 ={ 
                                                     {"zyets03","zyets04","zyets05","zyets06"},//住院数|
                                                     {"jcrs003","jcrs004","jcrs005","jcrs006"},//进厂人数|
                                                     {"jczpyl3","jczpyl4","jczpyl5","jczpyl6"},//进厂批阳例|
                                                     {"jczplh3","jczplh4","jczplh5","jczplh6"},//进厂批量数|
                                                     {"jczphg3","jczphg4","jczphg5","jczphg6"},//进厂批厚光数|
                                                     {"sgtzf13","sgtzf14","sgtzf15","sgtzf16"},//送蜗通知|
                                                     {"sgtzf33","sgtzf34","sgtzf35","sgtzf36"},//送呼吸通知书|
                                                     {"sgtzz53","sgtzz54","sgtzz55","sgtzz56"},//送guaxia通知书|
                                                     {"sgtzz33","sgtzz34","sgtzz35","sgtzz36"},//送胸科通知|
                                                     {"sgtzz13","sgtzz14","sgtzz15","sgtzz16"},//送内科通知|
                                                     //肺|
                                                     {"sgnl5f3","sgnl5f4","sgnl5f5","sgnl5f6"},//送甲类肺结核|
                                                     {"sgnl4f3","sgnl4f4","sgnl4f5","sgnl4f6"},//乙类|
                                                     {"sgnl3f3","sgnl3f4","sgnl3f5","sgnl3f6"},//送浸润性肺结核|
                                                     {"sgnl2f3","sgnl2f4","sgnl2f5","sgnl2f6"},//送血行城|
                                                     {"smzf5f3","smzf5f4","smzf5f5","smzf5f6"},//送支气管播散血行|
                                                     {"smzf4f3","smzf4f4","smzf4f5","smzf4f6"},//送支气管胸膜|
                                                     {"smzf3f3","smzf3f4","smzf3f5","smzf3f6"},//送支气管内膜|
                                                     {"smzf2f3","smzf2f4","smzf2f5","smzf2f6"},//送喉结核|
                                                     //淋巴周|
                                                     {"ldty5f3","ldty5f4","ldty5f5","ldty5f6"},//释甲|
                                                     {"ldty4f3","ldty4f4","ldty4f5","ldty4f6"},//送乙|
                                                     {"ldty3f3","ldty3f4","ldty3f5","ldty3f6"},//送上|
                                                     {"ldty2f3","ldty2f4","ldty2f5","ldty2f6"},//送淋|
                                                     //外情|
                                                     {"wqzy5f3","wqzy5f4","wqzy5f5","wqzy5f6"},//送x脊柱|
                                                     {"wqzy4f3","wqzy4f4","wqzy4f5","wqzy4f6"},
                                                     {"wqzy3f3","wqzy3f4","wqzy3f5","wqzy3f6"},//送x尿结|
                                                     {"wqzy2f3","wqzy2f4","wqzy2f5","wqzy2f6"},//送x泌尿|
                                                     {"sjlt5f3","sjlt5f4","sjlt5f5","sjlt5f6"},//送女性生殖道结核|
                                                     {"sjlt4f3","sjlt4f4","sjlt4f5","sjlt4f6"},//送男性生殖道结核|
                                                     {"sjlt3f3","sjlt3f4","sjlt3f5","sjlt3f6"},//送输卵管结核|
                                                     {"sjlt2f3","sjlt2f4","sjlt2f5","sjlt2f6"},//送输精管结核|
                                                     {"zlqq5f3","zlqq5f4","zlqq5f5","zlqq5f6"},//送心包结核|
                                                     {"zlqq4f3","zlqq4f4","zlqq4f5","zlqq4f6"},//送胃结核|
                                                     {"zlqq3f3","zlqq3f4","zlqq3f5","zlqq3f6"},//送肠结核|
                                                     {"zlqq2f3","zlqq2f4","zlqq2f5","zlqq2f6"},//送腹膜(敬再)结核|
                                                     {"zphm5f3","zphm5f4","zphm5f5","zphm5f6"},//送皮肤结核(B型)|
                                                     {"zphm4f3","zphm4f4","zphm4f5","zphm4f6"},//送眼结核|
                                                     {"zphm3f3","zphm3f4","zphm3f5","zphm3f6"},//送耳结核|
                                                     {"zphm2f3","zphm2f4","zphm2f5","zphm2f6"} };//送鼻结核|
        /// <summary>
        /// Seven slots per row. The first slot's name has no digit, for example "jtsg00", and slots
        /// 2 to 7 add suffixes 1 to 6, for example "jtsg001" to "jtsg006". Index 0 is therefore the
        /// unsuffixed column and index k, for k from 1 to 6, is the column ending in k.
        /// </summary>
        public static string[,] streb_etshsg_2009 ={ {"glys00","fsssys","fssgys","","","","" },//发送数统计|0|
                                                   {"jtsg00","jtsg001","jtsg002","jtsg003","jtsg004","jtsg005","jtsg006" },//进厂数|&IT|
                                                   {"shds00","shds001","shds002","shds003","shds004","shds005","shds006" },//收回皮片|&IT|
                                                   {"bxlwjz","bxlwjz1","bxlwjz2","bxlwjz3","bxlwjz4","bxlwjz5","bxlwjz6" },//表记录未收厂|&IT|
                                                   {"shrqs0","shrqs01","shrqs02","shrqs03","shrqs04","shrqs05","shrqs06" },//收回人份|&IT|
                                                   {"shdqs0","shdqs01","shdqs02","shdqs03","shdqs04","shdqs05","shdqs06" },//收回单结核|&IT|
                                                   {"shsts0","shsts01","shsts02","shsts03","shsts04","shsts05","shsts06" },
                                                   {"shns00","shns001","shns002","shns003","shns004","shns005","shns006" },
                                                   {"dwsh00","dwsh001","dwsh002","dwsh003","dwsh004","dwsh005","dwsh006" },
                                                   {"shzx00","shzx001","shzx002","shzx003","shzx004","shzx005","shzx006" },
                                                   {"shzd00","shzd001","shzd002","shzd003","shzd004","shzd005","shzd006" },
                                                   {"shdjs0","shdjs01","shdjs02","shdjs03","shdjs04","shdjs05","shdjs06" },
                                                   {"tsgjs0","tsgjs01","tsgjs02","tsgjs03","tsgjs04","tsgjs05","tsgjs06" },
                                                   {"jtswzd","jtswzd1","jtswzd2","jtswzd3","jtswzd4","jtswzd5","jtswzd6" },
                                                   {"sgqgs0","sgqgs01","sgqgs02","sgqgs03","sgqgs04","sgqgs05","sgqgs06" },
                                                   {"sggz00","sggz001","sggz002","sggz003","sggz004","sggz005","sggz006" },//送共振统计|&IT|
                                                   {"sgtj00","sgtj001","sgtj002","sgtj003","sgtj004","sgtj005","sgtj006" },//送cd统计|&IT|
                                                   {"sgnzd0","sgnzd01","sgnzd02","sgnzd03","sgnzd04","sgnzd05","sgnzd06" },//送内镜统计|&IT|
                                                   {"sgxz00","sgxz001","sgxz002","sgxz003","sgxz004","sgxz005","sgxz006" },//送胸总统计|&IT|
                                                   {"sgzs00","sgzs001","sgzs002","sgzs003","sgzs004","sgzs005","sgzs006" }};//送片总统计|&IT|
        /// <summary>
        /// Seven slots per row, with the same layout as the other period tables: the unsuffixed
        /// name first, then suffixes 1 to 6. Every row here is complete, with no empty slots.
        /// </summary>
        public static string[,] streb_jtettjfb1 ={{"dtjets","dtjets1","dtjets2","dtjets3","dtjets4","dtjets5","dtjets6" },//独立件|
                                                  //男督
                                                  {"nldms","nldms1","nldms2","nldms3","nldms4","nldms5","nldms6" },//男督导数|
                                                  {"nldmzs","nldmzs1","nldmzs2","nldmzs3","nldmzs4","nldmzs5","nldmzs6" },//男督导肺阴|
                                                  {"nldmz","nldmz1","nldmz2","nldmz3","nldmz4","nldmz5","nldmz6" },//男督导血行播散|
                                                  {"nldmzx","nldmzx1","nldmzx2","nldmzx3","nldmzx4","nldmzx5","nldmzx6" },//男督导支气管血行|
                                                  {"nldmx","nldmx1","nldmx2","nldmx3","nldmx4","nldmx5","nldmx6" },//男督导喉结核|
                                                  
                                                   //男管
                                                  {"sggms","sggms1","sggms2","sggms3","sggms4","sggms5","sggms6" },//男管理数|
                                                  {"sggmzs","sggmzs1","sggmzs2","sggmzs3","sggmzs4","sggmzs5","sggmzs6" },//男管理例数|
                                                  {"sggmz","sggmz1","sggmz2","sggmz3","sggmz4","sggmz5","sggmz6" },//男管点数|
                                                  {"sggmzx","sggmzx1","sggmzx2","sggmzx3","sggmzx4","sggmzx5","sggmzx6" },//男管例数|
                                                  {"sggmx","sggmx1","sggmx2","sggmx3","sggmx4","sggmx5","sggmx6" },//男管数|
                                                
                                                  //督导
                                                  {"sgdms","sgdms1","sgdms2","sgdms3","sgdms4","sgdms5","sgdms6" },//督导数|
                                                  {"sgdmzs","sgdmzs1","sgdmzs2","sgdmzs3","sgdmzs4","sgdmzs5","sgdmzs6" },//督导肺阴|
                                                  {"sgdmz","sgdmz1","sgdmz2","sgdmz3","sgdmz4","sgdmz5","sgdmz6" },//督导血行播散|
                                                  {"sgdmzx","sgdmzx1","sgdmzx2","sgdmzx3","sgdmzx4","sgdmzx5","sgdmzx6" },//督导支气管血行|
                                                  {"sgdmx","sgdmx1","sgdmx2","sgdmx3","sgdmx4","sgdmx5","sgdmx6" },//督导喉结核|
                                                   
                                                  //催办
                                                  {"tgzzkbs","tgzzkbs1","tgzzkbs2","tgzzkbs3","tgzzkbs4","tgzzkbs5","tgzzkbs6" },//催办空标数|
                                                  {"tgzzrs","tgzzrs1","tgzzrs2","tgzzrs3","tgzzrs4","tgzzrs5","tgzzrs6" },//催办人数|
                                                  {"tgzzhgrs","tgzzhgrs1","tgzzhgrs2","tgzzhgrs3","tgzzhgrs4","tgzzhgrs5","tgzzhgrs6" },//催办合规人数|
                                                  {"fpeglcz","fpeglcz1","fpeglcz2","fpeglcz3","fpeglcz4","fpeglcz5","fpeglcz6" },//初阅批阳数|
                                                  {"fpeglqf","fpeglqf1","fpeglqf2","fpeglqf3","fpeglqf4","fpeglqf5","fpeglqf6" },//签发批阳数|
                                                  {"fpeglza","fpeglza1","fpeglza2","fpeglza3","fpeglza4","fpeglza5","fpeglza6" },//阳复查批阳数|
                                              //阳管理
                                                {"yyblrs","yyblrs1","yyblrs2","yyblrs3","yyblrs4","yyblrs5","yyblrs6" },//阳管理人数|
                                                {"yzyyblrs","yzyyblrs1","yzyyblrs2","yzyyblrs3","yzyyblrs4","yzyyblrs5","yzyyblrs6" },//阳重点阳管数|
                                                //死亡报告卡
                                                {"syrs","syrs1","syrs2","syrs3","syrs4","syrs5","syrs6" },//死亡报告卡|
                                                //督导
                                                  {"nldmzj","nldmzj1","nldmzj2","nldmzj3","nldmzj4","nldmzj5","nldmzj6" },//督导肺阴|
                                                  {"sggmzj","sggmzj1","sggmzj2","sggmzj3","sggmzj4","sggmzj5","sggmzj6" },//男关房集
                                                  {"sgdmzj","sgdmzj1","sgdmzj2","sgdmzj3","sgdmzj4","sgdmzj5","sgdmzj6" }//督导肺阴|
        };
        //疾调统计分析2|
        public static string[,] streb_jtettjfb2 ={{"zy10","zy101" },
                                                  {"zy20","zy201" },
                                                  {"zy25","zy251" },
                                                  {"zy30","zy301" },
                                                  {"zy50","zy501" },
                                                  {"zy70","zy701" },
                                                  {"zy100","zy1001" },
                                                  //阳|
                                                  {"yy10","yy101" },
                                                  {"yy20","yy201" },
                                                  {"yy25","yy251" },
                                                  {"yy30","yy301" },
                                                  {"yy50","yy501" },
                                                  {"yy70","yy701" },
                                                  {"yy100","yy1001" }};
        //出券异常表|
        public static string[,] streb_cqtjb ={/*本月*/{"zcrs09","zcrs10","zcrs11","zcrs12","zcrs01","zcrs02","zcrs03","zcrs04","zcrs05","zcrs06","zcrs07","zcrs08"  },//正常人数|0|
                                              {"ycqts09","ycqts10","ycqts11","ycqts12","ycqts01","ycqts02","ycqts03","ycqts04","ycqts05","ycqts06","ycqts07","ycqts08" },//异常出券|0|
                                              {"ycqrcs09","ycqrcs10","ycqrcs11","ycqrcs12","ycqrcs01","ycqrcs02","ycqrcs03","ycqrcs04","ycqrcs05","ycqrcs06","ycqrcs07","ycqrcs08"},//异常出券人次|0|
                                             //上季度
                                             {"sjcqrcs09","sjcqrcs10","sjcqrcs11","sjcqrcs12","sjcqrcs01","sjcqrcs02","sjcqrcs03","sjcqrcs04","sjcqrcs05","sjcqrcs06","sjcqrcs07","sjcqrcs08"},//异常出券人次|0|
                                              {"cql09","cql10","cql11","cql12","cql01","cql02","cql03","cql04","cql05","cql06","cql07","cql08"},//合格率|0|
                                              {"qqbjrc09","qqbjrc10","qqbjrc11","qqbjrc12","qqbjrc01","qqbjrc02","qqbjrc03","qqbjrc04","qqbjrc05","qqbjrc06","qqbjrc07","qqbjrc08" },//半急人次|0|
                                              {"qqsjrc09","qqsjrc10","qqsjrc11","qqsjrc12","qqsjrc01","qqsjrc02","qqsjrc03","qqsjrc04","qqsjrc05","qqsjrc06","qqsjrc07","qqsjrc08" },//三急人次|0|
                                              {"qqqtrc09","qqqtrc10","qqqtrc11","qqqtrc12","qqqtrc01","qqqtrc02","qqqtrc03","qqqtrc04","qqqtrc05","qqqtrc06","qqqtrc07","qqqtrc08" }};//其他人次|0|
        //团干防艾数表|
        public static string[,] streb_tgfytjb ={ 
            {"ycrs","ycrs1","ycrs2","ycrs3","ycrs4","ycrs5","ycrs6" },
            {"scrs","scrs1","scrs2","scrs3","scrs4","scrs5","scrs6" },
            {"jcl","jcl1","jcl2","jcl3","jcl4","jcl5","jcl6" },
            {"nlbtzs","nlbtzs1","nlbtzs2","nlbtzs3","nlbtzs4","nlbtzs5","nlbtzs6" },
            {"nlbtzzs","nlbtzzs1","nlbtzzs2","nlbtzzs3","nlbtzzs4","nlbtzzs5","nlbtzzs6" },
            {"nlbtzz","nlbtzz1","nlbtzz2","nlbtzz3","nlbtzz4","nlbtzz5","nlbtzz6" },
            {"nlbtzzx","nlbtzzx1","nlbtzzx2","nlbtzzx3","nlbtzzx4","nlbtzzx5","nlbtzzx6" },
            {"nlbtzx","nlbtzx1","nlbtzx2","nlbtzx3","nlbtzx4","nlbtzx5","nlbtzx6" },
            {"nlbsgs","nlbsgs1","nlbsgs2","nlbsgs3","nlbsgs4","nlbsgs5","nlbsgs6" },
            {"nlbsgzs","nlbsgzs1","nlbsgzs2","nlbsgzs3","nlbsgzs4","nlbsgzs5","nlbsgzs6" },
            {"nlbsgz","nlbsgz1","nlbsgz2","nlbsgz3","nlbsgz4","nlbsgz5","nlbsgz6" },
            {"nlbsgzx","nlbsgzx1","nlbsgzx2","nlbsgzx3","nlbsgzx4","nlbsgzx5","nlbsgzx6" },
            {"nlbsgx","nlbsgx1","nlbsgx2","nlbsgx3","nlbsgx4","nlbsgx5","nlbsgx6" },
            {"sgbtzs","sgbtzs1","sgbtzs2","sgbtzs3","sgbtzs4","sgbtzs5","sgbtzs6" },
            {"sgbtzzs","sgbtzzs1","sgbtzzs2","sgbtzzs3","sgbtzzs4","sgbtzzs5","sgbtzzs6" },
            {"sgbtzz","sgbtzz1","sgbtzz2","sgbtzz3","sgbtzz4","sgbtzz5","sgbtzz6" },
            {"sgbtzzx","sgbtzzx1","sgbtzzx2","sgbtzzx3","sgbtzzx4","sgbtzzx5","sgbtzzx6" },
            {"sgbtzx","sgbtzx1","sgbtzx2","sgbtzx3","sgbtzx4","sgbtzx5","sgbtzx6" },
            {"beizhu","beizhu1","beizhu2","beizhu3","beizhu4","beizhu5","beizhu6" },//备注|
            {"nlbtzzj","nlbtzzj1","nlbtzzj2","nlbtzzj3","nlbtzzj4","nlbtzzj5","nlbtzzj6" },
            {"nlbsgzj","nlbsgzj1","nlbsgzj2","nlbsgzj3","nlbsgzj4","nlbsgzj5","nlbsgzj6" },
            {"sgbtzzj","sgbtzzj1","sgbtzzj2","sgbtzzj3","sgbtzzj4","sgbtzzj5","sgbtzzj6" }};
        //社管总体数统计表|
        public static string[,] streb_sgtztjb ={ {"kbrs","kbrs1","kbrs2","kbrs3","kbrs4","kbrs5","kbrs6" },//空标人数|0|
                                                   {"stjzzrs","stjzzrs1","stjzzrs2","stjzzrs3","stjzzrs4","stjzzrs5","stjzzrs6" },//肺结核治愈人数|0|
                                                   {"zzl","zzl1","zzl2","zzl3","zzl4","zzl5","zzl6" },//治愈率|0|
                                                   {"sgtzzc","sgtzzc1","sgtzzc2","sgtzzc3","sgtzzc4","sgtzzc5","sgtzzc6" },//送检标本数|0|
                                                   {"zchgl","zchgl1","zchgl2","zchgl3","zchgl4","zchgl5","zchgl6" },//接种率|0|
                                                   {"bz0","bz01","bz02","bz03","bz04","bz05","bz06" }};//备注|0|
        //压宇宇科报量总数|
        public static string[,] streb_yyblfptjb ={ {"gscrs","gscrs1","gscrs2","","","","" },//公示表|0|
                                                 {"ghdq1","ghdq11","ghdq12","","","","" },//滤泡院1表|0|
                                                 {"ghdq2","ghdq21","ghdq22","","","","" },//滤泡院2表|0|
                                                 {"ghfq","ghfq1","ghfq2","","","","" },//滤泡院3表|0|
                                                 {"pxscrs","pxscrs1","pxscrs2","pxscrs3","pxscrs4","pxscrs5","pxscrs6" },//文员数|0|
                                                 {"pxqd","pxqd1","pxqd2","pxqd3","pxqd4","pxqd5","pxqd6" },//汽定数|0|
                                                 {"pxzd","pxzd1","pxzd2","pxzd3","pxzd4","pxzd5","pxzd6" },//文指点数|0|
                                                 {"pxzhd","pxzhd1","pxzhd2","pxzhd3","pxzhd4","pxzhd5","pxzhd6" },//文指重点数|0|
                                                 {"yyscrs","yyscrs1","yyscrs2","yyscrs3","yyscrs4","yyscrs5","yyscrs6" },//局部文员数|0|
                                                 {"yydtz","yydtz1","yydtz2","yydtz3","yydtz4","yydtz5","yydtz6" },//局部独立数|0|
                                                 {"yyxs","yyxs1","yyxs2","yyxs3","yyxs4","yyxs5","yyxs6" },//localno数|0|
                                                 {"yyfych","yyfych1","yyfych2","yyfych3","yyfych4","yyfych5","yyfych6" },//局部非独皆|0|
                                                 {"yyyzmx","yyyzmx1","yyyzmx2","yyyzmx3","yyyzmx4","yyyzmx5","yyyzmx6" },//局部银针明显|0|
                                                 {"yyhbrs","yyhbrs1","yyhbrs2","yyhbrs3","yyhbrs4","yyhbrs5","yyhbrs6" },//局部核保人数|0|
                                                 {"fpczrs","fpczrs1","fpczrs2","fpczrs3","fpczrs4","fpczrs5","fpczrs6" },//初核方括物|0|
                                                 {"fpwhrs","fpwhrs1","fpwhrs2","fpwhrs3","fpwhrs4","fpwhrs5","fpwhrs6" },//文核人数|0|
                                                 {"fpqdjrs","fpqdjrs1","fpqdjrs2","fpqdjrs3","fpqdjrs4","fpqdjrs5","fpqdjrs6" }};//签订加人数|0|
        //压破裂方器统计表|
        public static string[] streb_yyblfptjb1={ 
                                                     "glbhbl",//滤泡核破裂|
                                                     "pxhbl1",//文殓1|
                                                     "pxhbl2",//文殓2|
                                                     "pxhbl3",//文殓3|
                                                     "yyblhbl1",//银针核时 袋1|
                                                     "yyblhbl2",//银针 核时 袋2|
                                                     "dtzfsl",//独立装分|
                                                     "xsfsl",//小 首朝|
                                                     "fychfsl",//饭照 核 |
                                                     "yzmxyyblfsl",//银针 明 银针 核 首罢|
                                                     "czhbl",//初残 核 寓|
                                                     "fpwhl",//分盆危 核|
                                                     "fphbl"};//分盆旧 核|
        //问七会容涌取统布表|
        public static string[,] streb_wgtjb ={ {"kqycrs2","kqycrs3","kqycrs4","kqycrs5","kqycrs6"},//口X夯|
                                               {"kqscrs2","kqscrs3","kqscrs4","kqscrs5","kqscrs6"},//口 t 邢迄
			                                   {"kqqcrs2","kqqcrs3","kqqcrs4","kqqcrs5","kqqcrs6"},//口 me 邢迄
                                               {"kqqcks2","kqqcks3","kqqcks4","kqqcks5","kqqcks6"},//口me M孟迄
                                               {"xsqcrs2","xsqcrs3","xsqcrs4","xsqcrs5","xsqcrs6"},//襞me 邢迄
                                               {"xqkbrs2","xqkbrs3","xqkbrs4","xqkbrs5","xqkbrs6"},//L 存 
                                               {"jzqcrs2","jzqcrs3","jzqcrs4","jzqcrs5","jzqcrs6"},//p= me邢迄
                                               {"jzqcks2","jzqcks3","jzqcks4","jzqcks5","jzqcks6"},//p= me:孟迄
                                               {"kqhqc2","kqhqc3","kqhqc4","kqhqc5","kqhqc6"},//集h的 me
                                               {"kqqj2","kqqj3","kqqj4","kqqj5","kqqj6"},//低集
                                               {"kqxql2","kqxql3","kqxql4","kqxql5","kqxql6"},//低 X礼
                                               {"kqjzlr2","kqjzlr3","kqjzlr4","kqjzlr5","kqjzlr6"},//低 p= 铝
                                               {"kqjzly2","kqjzly3","kqjzly4","kqjzly5","kqjzly6"}};//集 p= 伊套
        /// <summary>
        /// Three slots per row, suffixed 4, 5 and 6, for example "yycrs4" to "yycrs6". Column index
        /// 0 maps to suffix 4, so suffix = index + 4.
        /// </summary>
        public static string[,] streb_wgtjb1 ={ {"yycrs4","yycrs5","yycrs6"},//运翠人数|
			{"yscrs4","yscrs5","yscrs6"},//运 t 邢迄|
			{"yjcdcrs4","yjcdcrs5","yjcdcrs6"},//运寄厂铝多邢迄|
			{"yyjzrs4","yyjzrs5","yyjzrs6"},//运愿聚众数|
			{"yyqzrs4","yyqzrs5","yyqzrs6"},//运滤聚众寓|
			{"yyqzqt4","yyqzqt5","yyqzqt6"},//运滤聚众去套|
			{"sldcrs4","sldcrs5","sldcrs6"},//双六单厂铝多|
			{"ysldcl4","ysldcl5","ysldcl6"},//运双六单厂路|
			{"sljzrs4","sljzrs5","sljzrs6"},//双六来众铝多|
			{"ysljzl4","ysljzl5","ysljzl6"},//之双六聚众词|
			{"syhbrs4","syhbrs5","syhbrs6"},//器隧核报人多|
			{"syjzrs4","syjzrs5","syjzrs6"}};//器隧聚众数|
        /// <summary>
        /// Six slots per row, suffixed 1 to 6, for example "zcetrs1" to "zcetrs6". Column index 0
        /// maps to suffix 1, so suffix = index + 1, and there is no unsuffixed column.
        /// </summary>
        public static string[,] streb_wgtjb2 ={ {"zcetrs1","zcetrs2","zcetrs3","zcetrs4","zcetrs5","zcetrs6"},//正常俄嗯多|
                                                {"tlsxrs1","tlsxrs2","tlsxrs3","tlsxrs4","tlsxrs5","tlsxrs6"},//特立双显多|
                                                {"tlsxwtgrs1","tlsxwtgrs2","tlsxwtgrs3","tlsxwtgrs4","tlsxwtgrs5","tlsxwtgrs6"},//特立双显我 t 高路独|
                                                {"tlxsrsjw1","tlxsrsjw2","tlxsrsjw3","tlxsrsjw4","tlxsrsjw5","tlxsrsjw6"},//特立享双铝词境物|
                                                {"tlyyjzrs1","tlyyjzrs2","tlyyjzrs3","tlyyjzrs4","tlyyjzrs5","tlyyjzrs6"},//特立愿聚众多|
                                                {"tlxsrs1","tlxsrs2","tlxsrs3","tlxsrs4","tlxsrs5","tlxsrs6"},//特立享双惋|
                                                {"tljzrs1","tljzrs2","tljzrs3","tljzrs4","tljzrs5","tljzrs6"}};//特立聚众独|
        //压缩比表|
        public static string[,] streb_tyysyynbb={{"srlzs3","srlzs4","srlzs1","srlzs2"},
                                               {"srlsc3","srlsc4","srlsc1","srlsc2"},
                                               {"srlsg3","srlsg4","srlsg1","srlsg2"},
                                               {"srlrl3","srlrl4","srlrl1","srlrl2"},
                                               {"srldl3","srldl4","srldl1","srldl2"},
                                               {"srlroul3","srlroul4","srlroul1","srlroul2"},
                                               {"srlgl3","srlgl4","srlgl1","srlgl2"},
                                               {"srlyxl3","srlyxl4","srlyxl1","srlyxl2"},
                                               {"srltl3","srltl4","srltl1","srltl2"},
                                               {"srlsy3","srlsy4","srlsy1","srlsy2"},
                                               {"srlsyou3","srlsyou4","srlsyou1","srlsyou2"},
                                               {"gjlrl3","gjlrl4","gjlrl1","gjlrl2"},
                                               {"gjldb3","gjldb4","gjldb1","gjldb2"},
                                               {"gjlshc3","gjlshc4","gjlshc1","gjlshc2"},
                                               {"gjlwb13","gjlwb14","gjlwb11","gjlwb12"},
                                               {"gjlwb23","gjlwb24","gjlwb21","gjlwb22"},
                                               {"gjlwc3","gjlwc4","gjlwc1","gjlwc2"},
                                               {"gjlgai3","gjlgai4","gjlgai1","gjlgai2"},
                                               {"gjltie3","gjltie4","gjltie1","gjltie2"},
                                               {"gjlxin3","gjlxin4","gjlxin1","gjlxin2"},
                                               {"rllyzf3","rllyzf4","rllyzf1","rllyzf2"},
                                               {"rllydb3","rllydb4","rllydb1","rllydb2"},
                                               {"dblydsw3","dblydsw4","dblydsw1","dblydsw2"},
                                               {"dblydl3","dblydl4","dblydl1","dblydl2"}};
        //压死亡登记表|
        public static string[] streb_tyetyyzjb={"bjk","dljgmc","yeyjb","yeylb","yyyymm","jd",
                                                //压净e|
                                                "dyzcets1","dyzcets2","dyzcets3","dyzcets4","dyzcets5","dyzcets6","dyzcets7",
                                                //压嘉修|
                                                "yyjsscyets1","yyjsscyets2","yyjsscyets3","yyjsscyets4","yyjsscyets5","yyjsscyets6","yyjsscyets7"
                                                ,"dyjcrrs","dyjcts"
                                                ,"tyxl","tyzl","tygd","tydl","tydzp","tysc","tyclsc","tysg","tyrl","tydanl","tyroul","tygan","tyyl","tytang","tysyy"
                                                //药频明细|
                                                , "srlrl", "srldbz", "srlzf", "srlshc", "srlwss1", "srlwss2", "srlwssc", "srlgai", "srlxin", "srltie"
                                                , "gjlrl", "gjldbz", "gjlzf", "gjlshc", "gjlwss1", "gjlwss2", "gjlwssc", "gjlgai", "gjlxin", "gjltie"
                                                , "srjlrl", "srjldbz", "srjlzf", "srjlshc", "srjlwss1", "srjlwss2", "srjlwssc", "srjlgai", "srjlxin", "srjltie"
                                                //药频定服|
                                                , "rlsrlzf", "rlsrldbz","rlsrlzf1", "rlsrldbz1"
                                                //药频趋势|
                                                , "srldwxsp", "srldl", "srldwxsp1", "srldl1", "czwt", "bjkzbr", "yeyzbr"
                                               };
    
        //上报表的格式模板与空数据文档，键为表名（eb_...）
        public static Dictionary<string, string> DictSHBFormat = new Dictionary<string, string>();
        /// <summary>
        /// Pairs with DictSHBFormat: init fills both in the same pass with the same keys. For each
        /// table this one holds the blank data document, in which every field is set to "0". Both
        /// dictionaries start empty when the class is first touched and stay empty until init runs.
        /// Before that, a lookup through the indexer throws KeyNotFoundException, and TryGetValue
        /// returns false. Both fields are public, static and writable, so all code in the process
        /// shares this one pair of dictionaries, and anything that changes an entry changes it for
        /// every later reader.
        /// </summary>
        public static Dictionary<string, string> DictSHBData = new Dictionary<string, string>();

        /// <summary>
        /// 由上面各表的字段名生成：格式 &lt;ReportFile&gt;&lt;MainDataItems&gt;&lt;DataItem Name/&gt;，
        /// 数据 &lt;ReportData ReportCode&gt;&lt;MainData 字段="0"/&gt;
        /// </summary>
        public static void init()
        {
            // BindingFlags.Public | BindingFlags.Static returns every public static field of this
            // class, and that includes the two dictionaries. Reflection does not promise
            // declaration order, but each table is handled on its own and writes only its own key,
            // so the order in which tables are visited does not change the result. Only public
            // static fields are seen. A table made private or internal, turned into an instance
            // field, or turned into a property would no longer be found. It would then drop out of
            // both dictionaries without any error.
            foreach (FieldInfo f in typeof(SHBFormat).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // The "streb_" prefix is what marks a field as a report table. DictSHBFormat and
                // DictSHBData fail this test, and that keeps them away from the cast to
                // System.Array below, which would throw for a dictionary. A new table must use
                // this prefix to get entries. Any other public static field whose name starts with
                // "streb_" must hold an array; if it does not, the cast fails and init stops with
                // an exception, leaving the dictionaries only partly filled.
                if (!f.Name.StartsWith("streb_"))
                {
                    // A skipped field gets no entry in either dictionary and no ReportCode, so
                    // code that looks up a key built from such a field's name finds nothing.
                    continue;
                }
                // Substring(3) drops the first three characters, "str". So "streb_jtetbj" becomes
                // "eb_jtetbj" and "streb_bjryqk_2008" becomes "eb_bjryqk_2008". This key is both
                // the dictionary key and the ReportCode attribute written into both XML strings.
                // Every field that gets this far starts with the same "streb_" prefix, so distinct
                // field names always give distinct keys, and no table can overwrite another
                // table's entry. Renaming a table field also renames its report code, and any
                // stored or transmitted document that carries the old code will then no longer
                // match.
                string key = f.Name.Substring(3);
                // items collects the DataItem elements for the format template, and data collects
                // the attribute text for the MainData element. Both are created fresh for each
                // table, so names never carry over from one table's documents into another's. The
                // duplicate test below also looks only within the current table, so the same name
                // may appear in two different tables and be emitted in both. data also serves as
                // the record of which names this table has already emitted.
                StringBuilder items = new StringBuilder(), data = new StringBuilder();
                // The cast to System.Array lets one loop handle both one-dimensional tables, such
                // as streb_rytjqk, and rectangular two-dimensional ones, such as streb_jtetbj.
                // foreach over a multi-dimensional array visits elements in row-major order: all
                // of row 0 left to right, then row 1, and so on. For streb_wgtjb1 the order is
                // yycrs4, yycrs5, yycrs6, yscrs4, yscrs5, and onward. Reordering rows or columns
                // in a table therefore also reorders the DataItem elements and MainData attributes
                // that init produces for it.
                foreach (object o in (System.Array)f.GetValue(null))
                {
                    // "as string" gives the element back as a string. Every table here is a string
                    // array, so each element converts. A null element would give null, and the
                    // emptiness test that follows would skip it.
                    string name = o as string;
                    // Two filters apply here. First, empty strings pad the slots a line lacks and
                    // produce nothing: in streb_jtetbj the all-empty row adds no item, and the row
                    // {"","","","","slscs04","slscs05","slscs06"} adds only its last three names.
                    // Second, the test searches the attribute text built so far for a space, the
                    // name and "=". Each attribute is written in that form, so a match means the
                    // name was already emitted; the repeat is dropped and the name keeps its first
                    // position. The leading space and the trailing "=" stop a short name from
                    // matching inside a longer one, such as "kbrs" against "kbrs1" in
                    // streb_sgtztjb.
                    if (!string.IsNullOrEmpty(name) && data.ToString().IndexOf(" " + name + "=") < 0)
                    {
                        // Each accepted name becomes one self-closing DataItem element in the
                        // template. It is added at the same moment as its attribute in the data
                        // text, so the two documents always list the same names in the same order.
                        // The name is placed between quotes exactly as it stands in the table,
                        // with no escaping. Every name shown in these tables is made only of
                        // lowercase letters and digits.
                        items.Append("<DataItem Name=\"" + name + "\" />");
                        // Every field starts at the literal value "0", so the data document is a
                        // blank report with one zero per field. The same text also serves as the
                        // memory for the duplicate test above, which is why it is appended in the
                        // form of a space, the name, "=" and the value. The name becomes an XML
                        // attribute name, so the document only parses if it is a valid XML name.
                        // The shown names all begin with a letter, which satisfies that.
                        data.Append(" " + name + "=\"0\"");
                    }
                }
                // For streb_wgtjb1 this stores, under "eb_wgtjb1", the string <ReportFile
                // ReportCode="eb_wgtjb1"><MainDataItems><DataItem Name="yycrs4" /><DataItem
                // Name="yycrs5" />, and so on up to syjzrs6, followed by
                // </MainDataItems></ReportFile>. The indexer assigns rather than adds. A second
                // call to init therefore replaces each entry with the same text instead of
                // throwing on an existing key. A table whose elements are all empty still gets an
                // entry, with nothing inside MainDataItems.
                DictSHBFormat[key] = "<ReportFile ReportCode=\"" + key + "\"><MainDataItems>" + items + "</MainDataItems></ReportFile>";
                // For the same table this stores <ReportData ReportCode="eb_wgtjb1"><MainData
                // yycrs4="0" yycrs5="0" yycrs6="0" yscrs4="0" and so on, ending with />. Each
                // attribute already carries its own leading space from the collected text, so
                // "<MainData" is written with no space after it, and a table with no names gives
                // "<MainData />". This line runs in the same pass as the format entry, so once
                // init finishes without an exception, both dictionaries hold the same set of keys.
                DictSHBData[key] = "<ReportData ReportCode=\"" + key + "\"><MainData" + data + " /></ReportData>";
            }
        }
    }
}

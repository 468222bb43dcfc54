  /*
   * Builds one HTML string that reports child counts three times: for all members, for local
   * members and for members from elsewhere, chosen by the LOCATION attribute. Each pass lays out a
   * per-class boy/girl/total grid in side-by-side columns, then an age table that buckets children
   * by whole years. Counts come from XPath queries on class nodes and on the "Class" document in
   * DomDataBase. The rest of the file holds shared static state and small record structs for the
   * partial class.
   */
  using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ET;
namespace Alritia.Sylenex
{
	public static partial class js2cFunctions
	{
		/// <summary>
		/// Any exception ends the build quietly, and the HTML gathered up to that point is
		/// returned. An empty title and strday are allowed; an empty strday means ages are taken as
		/// of today.
		/// </summary>
		public static string StatisticsAgeReport(string title, string strday)
		{
			StringBuilder sb = new StringBuilder();
			XmlNodeList classes = GetClasses("0", "");
			// The grid needs one row per class plus one whole-school total row, so it checks
			// classes.Count + 1. Above 28 rows it uses three narrower columns with tighter
			// padding.
			int columnCount = 2;
			int cellPadding = 5;
			if (classes.Count + 1 > 28)
			{
				columnCount = 3;
				cellPadding = 3;
			}
			// For example, 30 classes give 31 rows, so three columns and Ceiling(31/3) = 11 rows
			// per column. The last column then has 9 filled rows and 2 blank ones.
			int rowsPerColumn = (int)Math.Ceiling((double)(classes.Count + 1) / (double)columnCount);
			string pageHead = title + "<table border = 0 style='width:100%;font-weight:bold;' cellpadding=2 cellspacing = 0><tr>";
			// Each filter is spliced into an XPath predicate after the SEX test. The first is
			// blank so that nothing is filtered. Its index matches groupNames and the outer loop
			// counter.
			string[] locationFilters = new string[]
			{
				" ",
				"and (@LOCATION = '本片' or @LOCATION = '本区外片' or @LOCATION = '本市外区' or  @LOCATION = '')",
				"and (@LOCATION='外埠' or @LOCATION='外籍' or @LOCATION='港澳台')"
			};
			string[] groupNames = new string[]
			{
				"所有成员",
				"本地成员",
				"外地成员"
			};
			try
			{
				for (int group = 0; group < 3; group++)
				{
					sb.Append(string.Format(pageHead, group == 2 ? "" : "page-break-after:always;", groupNames[group]));
					int total = 0;
					int boys = 0;
					int girls = 0;
					for (int col = 0; col < columnCount; col++)
					{
						sb.Append("<td style='width:" + (100 / columnCount).ToString() + "%;'><table class='tableDraw3' style='width:100%;height:100%;font-size:12pt;' cellspacing = 0 cellpadding=" + cellPadding.ToString() + "><tr><td>班级</td><td>男孩</td><td>女孩</td><td>合计</td></tr>");
						for (int row = 0; row < rowsPerColumn; row++)
						{
							// Classes fill the grid column by column. With 11 rows per column,
							// column 1 row 0 is index 11. Classes come before the total row in
							// this order, so boys, girls and total are complete when the total row
							// is written.
							int index = col * rowsPerColumn + row;
							if (index < classes.Count)
							{
								XmlNode classNode = classes[index];
								// Only FO nodes whose SEX is exactly 男 or 女 are counted. Nodes
								// with any other SEX value add to no per-class or total figure.
								int boyCount = classNode.SelectNodes("FO[@SEX='男' " + locationFilters[group] + "]").Count;
								int girlCount = classNode.SelectNodes("FO[@SEX='女' " + locationFilters[group] + "]").Count;
								int classTotal = boyCount + girlCount;
								sb.Append("<tr><td>" + classNode.Attributes["NA"].Value + "</td><td>" + boyCount + "</td><td>" + girlCount + "</td><td>" + classTotal + "</td></tr>");
								total += classTotal;
								boys += boyCount;
								girls += girlCount;
							}
							else if (index == classes.Count)
							{
								sb.Append("<tr><td>全园</td><td>" + boys + "</td><td>" + girls + "</td><td>" + total + "</td></tr>");
							}
							else
							{
								// Blank rows pad the last column so all the column tables keep the
								// same height.
								sb.Append("<tr><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td></tr>");
							}
						}
						sb.Append("</table>");
						// A spacer cell separates adjacent column tables. None follows the last
						// one.
						if (col != columnCount - 1)
						{
							sb.Append("</td><td>&nbsp;&nbsp;&nbsp;</td>");
						}
					}
					sb.Append("</tr></table><br /><br /><br /><br /><table class='tableDraw3' style='width:100%;font-size:12pt;' cellpadding=" + cellPadding.ToString() + " cellspacing = 0><tr><td>全园</td><td>总人数</td><td>0岁</td><td>1岁</td><td>2岁</td><td>3岁</td><td>4岁</td><td>5岁</td><td>6岁</td><td>7岁</td><td>8岁</td><td>其余</td></tr>");
					// Each filter opens a predicate and leaves it unclosed; the query below
					// appends the location filter and the closing bracket. "1=1" matches every FO
					// node, whatever its SEX.
					string[] sexFilters = new string[]
					{
						"[@SEX = '男'",
						"[@SEX = '女'",
						"[1=1"
					};
					string[] sexLabels = new string[]
					{
						"男孩人数",
						"女孩人数",
						"全园人数"
					};
					// Rows are boys, girls and everyone. Columns 0–8 are exact ages in years, and
					// column 9 holds every child aged 9 or more.
					int[,] ageCounts = new int[3, 10];
					XmlDocument classDoc = (XmlDocument)DomDataBase.instance().domDB["Class"];
					XmlNodeList children = classDoc.SelectNodes("//KI[" + GetExcePath("0", 0) + "]/FO[(@SEX='男' or @SEX='女')" + locationFilters[group] + "]");
					for (int k = 0; k < children.Count; k++)
					{
						XmlAttribute birthdayAttribute = children[k].Attributes["BDAY"];
						// A child with no BDAY attribute is skipped here, so it is left out of the
						// age columns but still counted in the total column.
						string birthday = birthdayAttribute == null ? "" : birthdayAttribute.Value;
						string sex = children[k].Attributes["SEX"].Value;
						if (birthday != "")
						{
							string age = strday == "" ? Function.GetAge(birthday) : Function.GetAgeFromDate(birthday, strday);
							// Only the whole years before the '.' are used. A non-numeric or
							// negative age leaves the child out of the age columns.
							int years;
							if (!int.TryParse(age.Split('.')[0], out years) || years < 0)
							{
								continue;
							}
							// For example, an age of "10.3" gives years = 10, which goes to column
							// 9. An age of "4.11" goes to column 4.
							int column = years > 8 ? 9 : years;
							// The query only returns 男 or 女, so the else branch here means girls.
							if (sex == "男")
							{
								ageCounts[0, column]++;
							}
							else
							{
								ageCounts[1, column]++;
							}
							ageCounts[2, column]++;
						}
					}
					for (int sexIndex = 0; sexIndex < 3; sexIndex++)
					{
						// The total column comes from a separate query, not from summing the age
						// columns. It can be higher than their sum when birthdays are missing or
						// ages do not parse. For the "all" row it also counts FO nodes with other
						// SEX values.
						int count = classDoc.SelectNodes("//KI[" + GetExcePath("0", 0) + "]/FO" + sexFilters[sexIndex] + locationFilters[group] + "]").Count;
						sb.Append("<tr><td>" + sexLabels[sexIndex] + "</td><td>" + count + "</td>");
						for (int ageIndex = 0; ageIndex < 10; ageIndex++)
						{
							sb.Append("<td>" + ageCounts[sexIndex, ageIndex] + "</td>");
						}
						sb.Append("</tr>");
					}
					sb.Append("</table></div>");
				}
			}
			catch (Exception)
			{
			}
			return sb.ToString();
		}

		private static BackupServiceClient myBackupService = AppSystem.myBackupService;

		public static string ReportHeadFontStyle = "font:normal normal bold 20pt 宋体;";

		private static string appUpdatename = "UpgradeFood.exe";

		private static string tempfolder = "tempupdate";

		public static bool ishandlelog = false;

		public static Dictionary<string, string> DictUrlEvent = new Dictionary<string, string>();

		public static Hashtable hsshbdoc = new Hashtable();

		public static string strshbsrc = "";

		public static string strshbformatsrc = "";

		public static string strshbwhere = "";

		public static Hashtable hsBcInfo = new Hashtable();

		public static Hashtable hsImmunity = new Hashtable();

		private static ArrayList mPIArray = new ArrayList();

		public static string isimmjzed = "0";

		public static Hashtable hsImmBcChild = new Hashtable();

		public static bool ishandlewritelog = false;

		/// <summary>
		/// The five slots stay null until something assigns them.
		/// </summary>
		public static XmlDocument[] xdDrawing = new XmlDocument[5];

		private static Hashtable hsClassPersonId = new Hashtable();

		/// <summary>
		/// StartDates and EndDates stay null until assigned, so readers must check for null.
		/// </summary>
		private static string[] StartDates = null;

		private static string[] EndDates = null;

		private static Hashtable PantryHistory = new Hashtable();

		public static double HestAge = 2.0;

		public static bool isSixpj = false;

		public static string[] weekname = new string[]
		{
			"星期一",
			"星期二",
			"星期三",
			"星期四",
			"星期五",
			"星期六",
			"星期日"
		};

		private static string FatManageNodeId = "FrManage";

		public static string[] ArrFATSX = new string[]
		{
			"SL",
			"JSSD",
			"YS",
			"TYL",
			"YZSP",
			"RS",
			"BJL",
			"YKC",
			"TS",
			"HWHD",
			"YDZL",
			"YDQD",
			"MTSJ",
			"MZPL"
		};

		public static string[] ArrFATYY = new string[]
		{
			"JWBS",
			"MQWT",
			"ZLYJ"
		};

		/// <summary>
		/// The indexer reads and writes a fixed 13-slot array, so indexes outside 0–12 throw
		/// IndexOutOfRangeException. A default-constructed instance has a null array, and any index
		/// on it throws NullReferenceException.
		/// </summary>
		private struct PlanFoodObject
		{
			public string Id;

			public string Name;

			private string[] array;

			public PlanFoodObject(string id, string name)
			{
				this.Id = id;
				this.Name = name;
				this.array = new string[13];
			}

			public string this[int param]
			{
				get
				{
					return this.array[param];
				}

				set
				{
					this.array[param] = value;
				}
			}
		}

		public static class WeekPantry
		{
			public static XmlNode xnNutrition;

			public static string strSD;

			public static int iDaycount;

			public static XmlNode xnPantry;

			public static double[] refIntake;

			public static string strCrowdId;

			/// <summary>
			/// These are six meal ranges in percent. arrMealBzs holds one fraction per entry in the
			/// same order, and each fraction lies inside its range here; for example, 0.35 falls
			/// inside 30～40.
			/// </summary>
			public static string[] arrMealsStruct = new string[]
			{
				"25～30",
				"5～10",
				"30～40",
				"5～10",
				"20～30",
				"5～10"
			};

			public static string[] arrMealBzs = new string[]
			{
				"0.25",
				"0.05",
				"0.35",
				"0.05",
				"0.2",
				"0.05"
			};

			/// <summary>
			/// Ratios below 80% are styled as lacking, ratios above 120% as excessive, and ratios
			/// from 80% to 120% get no class.
			/// </summary>
			public static string legend = "<div>不足：<span class='tdLack'>比率&lt;80%</span>&nbsp;&nbsp;&nbsp;过量：<span class='tdExcessive'>比率&gt;120%</span>&nbsp;&nbsp;&nbsp;适量：<span>比率在120%到80%之间</span></div>";

			public static string[] arrNutritions = new string[]
			{
				"CAL",
				"PRO",
				"FAT",
				"VA2",
				"VA",
				"CARO",
				"VB1",
				"VB2",
				"VC",
				"CA",
				"ZN",
				"FE"
			};
		}

		/// <summary>
		/// Both values are set only by the constructor and exposed read-only. A default instance
		/// returns null for both.
		/// </summary>
		public struct Recorder
		{
			private string recordId;

			private string recordName;

			public string RecordId
			{
				get
				{
					return this.recordId;
				}
			}

			public string RecordName
			{
				get
				{
					return this.recordName;
				}
			}

			public Recorder(string id, string name)
			{
				this.recordId = id;
				this.recordName = name;
			}
		}

		public struct StatisticsConfig
		{
			private string domname;

			private string recordid;

			private string recordidname;

			private string att;

			private string attname;

			private string selvalue;

			private string blankcount;

			private string path;

			public string DomName
			{
				get
				{
					return this.domname;
				}
			}

			public string RecordId
			{
				get
				{
					return this.recordid;
				}
			}

			public string RecordIdName
			{
				get
				{
					return this.recordidname;
				}
			}

			public string Attribute
			{
				get
				{
					return this.att;
				}
			}

			public string AttributeName
			{
				get
				{
					return this.attname;
				}
			}

			public string SelectValue
			{
				get
				{
					return this.selvalue;
				}
			}

			public string BlankCount
			{
				get
				{
					return this.blankcount;
				}
			}

			public string Path
			{
				get
				{
					return this.path;
				}
			}

			/// <summary>
			/// The full constructor sets every field. The shorter overloads chain here, passing
			/// empty strings for the record id, record name and select value, or for the path.
			/// </summary>
			public StatisticsConfig(string DomName, string recordid, string recordidname, string att, string attname, string selvalue, string blankcount, string path)
			{
				this.domname = DomName;
				this.recordid = recordid;
				this.recordidname = recordidname;
				this.att = att;
				this.attname = attname;
				this.selvalue = selvalue;
				this.blankcount = blankcount;
				this.path = path;
			}

			public StatisticsConfig(string DomName, string att, string attname, string blankcount, string path) : this(DomName, "", "", att, attname, "", blankcount, path)
			{
			}

			public StatisticsConfig(string DomName, string recordid, string recordidname, string att, string attname, string selvalue, string blankcount) : this(DomName, recordid, recordidname, att, attname, selvalue, blankcount, "")
			{
			}
		}

		private struct CacheDish
		{
			public string Weight;

			public XmlNodeList SubFoods;
		}

		private struct FatRecord
		{
			public string Weight;

			public string Evaluate;
		}

		/// <summary>
		/// Assigning this struct copies its fields. The FoodNode reference stays shared, so both
		/// copies point to the same XmlNode.
		/// </summary>
		public struct FoodObject
		{
			public string Name;

			public string ID;

			public string Weight;

			public string CY;

			public string Price;

			public string EP;

			public XmlNode FoodNode;
		}
	}
}

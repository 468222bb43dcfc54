/*
 * Keeps the in-memory XML documents held by DomDataBase in step with class management: the "Class"
 * tree of an FK root with KI class nodes and FO member nodes, the "Redeploy" change log and the
 * "crowd" totals. Many methods only forward to AppSystem. The class methods load a document when
 * its domDB entry is null, edit nodes through XPath and then call Save. Moving members runs
 * ResetMemberClass, which logs each member through WriteRedeploy before ModifyClassPerson moves
 * it, and UpdateCrowdInfo then recounts the crowds from the Class tree. Read methods return
 * Sp-separated strings or array literals of quoted strings.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Data.OleDb;
using System.Collections.Generic;


namespace Alritia.Sylenex
{
	/// <summary>
	/// js2cFunctions 的摘要说明。
	/// </summary>
	public static partial class js2cFunctions
	{
		
		                 #region Dom操作
        /// <summary>
        /// These overloads pass their arguments unchanged to AppSystem and add no checks of their
        /// own; the other one-line DOM wrappers below work the same way.
        /// </summary>
        public static void AddHashtable(Hashtable hs, string name, System.Xml.XmlDocument value)
		{
			AppSystem.AddHashtable(hs,name,value);
		}
		public static void AddHashtable(Hashtable hs, int name, XmlNode value)
		{
			AppSystem.AddHashtable(hs,name,value);
		}
		
		public static void SetAttribute(XmlNode  node, string attname, string attvalue)
		{
			AppSystem.SetAttribute(node,attname,attvalue);
		}
		
		public static string[] getLevelString(int level, string DomName)
		{
			return AppSystem.getLevelString(level,DomName);
		}
		
		/// <summary>
		/// 初始化XML文档
		/// </summary>
		/// <param name="DomName">操作的DOM文档</param>
		public static void LoadXmlDom(string DomName) 
		{   
			AppSystem.LoadXmlDom(DomName);
		}

		public static void LoadXmlDom(string DomName,string firstTagName,string fileTagName,string lastTagName,string idlabel,string namelabel) 
		{   
			AppSystem.LoadXmlDom(DomName,firstTagName,fileTagName,lastTagName,idlabel,namelabel);
		}
		
		
		public static XmlNode  SelectDom(string DomName, string ID,string level)
		{		
			return AppSystem.SelectDom(DomName,ID,level);
		}
		public static string[] GetDomAttribute(string DomName, string ID,string level)
		{
			return AppSystem.GetDomAttribute(DomName,ID,level);
		}
        /// <summary>
        /// 得到根节点属性
        /// </summary>
        /// <param name="DomName"></param>
        /// <param name="ID"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public static string GetRootDomAttribute(string DomName, string ID, string level)
        {
            return AppSystem.GetRootDomAttribute(DomName, ID, level);
        }

        /// <summary>
        /// 根据节点得到属性
        /// </summary>
        /// <param name="DomName"></param>
        /// <param name="seldom"></param>
        /// <returns></returns>
        public static string[] GetDomAttrByNode(string DomName, XmlNode seldom)
		{
			return AppSystem.GetDomAttrByNode(DomName,seldom);
		}
		
		public static string GetRootDomID( string DomName,string firstTagName,string fileTagName,string lastTagName,string idlabel,string namelabel)
		{
			return AppSystem.GetRootDomID(DomName,firstTagName,fileTagName,lastTagName,idlabel,namelabel);
		}
		
		public static void CloneRootDom(string DomName,string ID)
		{
		}
		
		public static void InsertBeforeNode(string DomName, string childNodeId,string MoveId,
			string pNodeId,string childlevel,string movelevel,string plevel)
		{
			AppSystem.InsertBeforeNode(DomName,childNodeId,MoveId,pNodeId,childlevel,movelevel,plevel);
		}

		public static void InsertAfterNode(string DomName, string childNodeId,string MoveId,
			string pNodeId,string childlevel,string movelevel,string plevel)
		{
			AppSystem.InsertAfterNode(DomName,childNodeId,MoveId,pNodeId,childlevel,movelevel,plevel);
		}
                
		public static void AppendNode(string DomName, string childNodeId,string pNodeId,string childlevel,string plevel)
		{
			 AppSystem.AppendNode(DomName,childNodeId,pNodeId,childlevel,plevel);
		}

		public static XmlNode  CreateNewNode(string DomName,string style, string id, string name)
		{
			return AppSystem.CreateNewNode(DomName,style, id, name);
		}
        public static void saveClass(XmlNode childNode)
        {
             AppSystem.saveClass(childNode);
        }
		
		public static void RemoveNode(string DomName, string ID,string level)
		{
            // Only the Class document logs removals. The log entry must be written before
            // AppSystem.RemoveNode runs, because WriteRedeploy looks the member up in the Class
            // tree and reads its parent class, which are gone afterwards.
            if (DomName == "Class")
            {
                XmlNode node = SelectDom(DomName, ID, level);

                if (node != null)
                {
                    // The parent's ID is logged as the old class, with an empty crowd id (stored
                    // as "Updefault"), new class "0" and operation "4". With that pair
                    // WriteRedeploy leaves NCLID and NCLNAME unset. It logs nothing when no FO
                    // with this ID and a BDAY attribute exists.
                    WriteRedeploy(ID, node.ParentNode.Attributes["ID"].Value, "", "0", "4");
                }
            }

			AppSystem.RemoveNode(DomName,ID,level);
		}
		/// <summary>
		/// 班级管理，改变成员班级(批量)，移动班级调用这个方法
		/// </summary>
		/// <param name="strOldClassid"></param>
		/// <param name="strNewClassid"></param>
		/// <returns></returns>
		public static string MassChangeClasses(string strOldClassid,string strNewClassid)
		{
		    // Both arguments are parallel lists split on Sp.s3. Entry i of the old list names a
		    // source class whose members move to the class at entry i of the new list, and a "0"
		    // or blank target sends them out of all classes. The new list sets the loop count, so
		    // the old list needs at least as many entries, or the indexing throws and the change
		    // is rolled back.
		    string DomName = "Class";
			if (DomDataBase.instance().domDB[DomName] == null)
			{
				LoadXmlDom(DomName);
			}
			// A deep copy of the whole FK tree is taken before any edit. The catch block puts this
			// copy's content back and saves, so a failure anywhere restores the Class tree and the
			// method returns "0".
			XmlNode oldNode = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FK").CloneNode(true);
			string[] arrOldClassid;string[] arrNewClassid;
			Hashtable domNo;
			string[] arrCid;
			int coi;
			try
			{
				arrOldClassid = strOldClassid.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
				arrNewClassid = strNewClassid.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
				domNo = new Hashtable();
				// arrCid records each distinct target id in first-seen order and coi counts them,
				// so the final loop can walk domNo by position. Duplicate targets share one clone.
				arrCid = new string[arrNewClassid.Length];
				coi = 0;
				//添加新班级
				for (int i = 0; i < arrNewClassid.Length; i++)
				{
					if (arrNewClassid[i] != "0" && arrNewClassid[i].Trim().Length > 0)
					{
						// A target that is also a source is cloned shallow (attributes only),
						// because its own members move away when its turn as a source comes; a
						// deep clone would leave them in both places. Example: with old A,B and
						// new B,C, B's clone gets only A's members, while C's clone keeps C's
						// members and gains B's. An unknown target id makes SelectSingleNode
						// return null and CloneNode throw, which rolls everything back.
						XmlNode s = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//KI[@ID='" + arrNewClassid[i] + "']").CloneNode(NotSourceClass(arrOldClassid,arrNewClassid[i]));
						if (!domNo.ContainsKey(arrNewClassid[i]))
						{
							domNo.Add(arrNewClassid[i], s);
							arrCid[coi] = arrNewClassid[i];
							coi++;
						}
					}
				}
								
				for (int i = 0; i < arrNewClassid.Length; i++)
				{
					// The source is read from the live document, not from the clones, so a class
					// that is both target and source still hands on its original members here. Its
					// clone only holds what earlier sources added.
					XmlNode souce = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//KI[@ID='" + arrOldClassid[i] + "']");
					if (arrNewClassid[i] == "0" || arrNewClassid[i].Trim().Length == 0)
					{
						// With isclassid "1", ResetMemberClass treats the id as a class and logs
						// every member with operation "1" before removing it. Because the target
						// is "0", it also recounts crowds and saves the Class and Redeploy
						// documents itself.
						ResetMemberClass("1", "1", arrOldClassid[i], "0");
					}
					else
					{
						XmlNode s = (XmlNode)domNo[arrNewClassid[i]];
						// Appending to InnerXml re-parses the source's members as new nodes under
						// the clone, keeping their attributes and children.
						s.InnerXml += souce.InnerXml;
						AddHashtable(domNo, arrNewClassid[i], s);
					}
					if (souce != null)
					{
						// Emptying the live source afterwards turns the copy into a move. A null
						// source is skipped.
						souce.InnerXml = "";
					}
				}
				for (int i = 0; i < domNo.Count; i++)
				{
					XmlNode newdom = (XmlNode)domNo[arrCid[i]];
					XmlNode olddom = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//KI[@ID='" + arrCid[i] + "']");
					// Each original target KI is swapped for its rebuilt clone, which keeps the
					// original attributes and its place in the tree.
					olddom.ParentNode.ReplaceChild(newdom, olddom);
				}
				// The Class tree is saved before the crowds are recounted. The crowd document is
				// loaded first because UpdateCrowdInfo does not load it.
				DomDataBase.instance().Save(DomName);
				//更新人群信息
				if (DomDataBase.instance().domDB["crowd"] == null)
				{
					LoadXmlDom("crowd");
				}
				UpdateCrowdInfo();
				return "1";
			}
			catch (Exception)
			{
				((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FK").InnerXml = oldNode.InnerXml;
				DomDataBase.instance().Save(DomName);
				return "0";
			}
		}
        /// <summary>
        /// Returns false as soon as classid equals any entry of arrOldClassid, and true otherwise,
        /// including for an empty array. MassChangeClasses uses the result as the deep-clone flag.
        /// </summary>
        public static bool NotSourceClass(string[] arrOldClassid, string classid)
		{
			for (int i = 0; i < arrOldClassid.Length; i++)
			{
				if (arrOldClassid[i] == classid)
				{
					return false;					
				}
			}
			return true;
		}
		/// <summary>
		/// 成员班级调整
		/// </summary>
		/// <param name="isgo"></param>
		/// <param name="isclassid"></param>
		/// <param name="oldid"></param>
		/// <param name="newid"></param>
		public static void ResetMemberClass(string isgo, string isclassid, string oldid, string newid)
		{
			// isgo is passed through as the operation type of every log entry. isclassid "0" means
			// oldid lists member ids; any other value means it lists class ids whose FO members
			// all move. newid "0" removes members instead of moving them.
			if (DomDataBase.instance().domDB["Redeploy"] == null)
			{
				LoadXmlDom("Redeploy");
			}
			string[] arrOldid;
			arrOldid = oldid.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
			
			if (isclassid == "0")
			{
				for (int i = 0; i < arrOldid.Length; i++)
				{ 
					//移动小孩时查找旧班级
					XmlNode olddom = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//KI/FO[@ID='" + arrOldid[i] + "']|//FO[@ID='" + arrOldid[i] + "']");
					// The union of the two paths matches the member wherever it sits, and
					// SelectSingleNode takes the first match in document order. The parent's ID is
					// logged as the old class and the member's CID as its crowd, before
					// ModifyClassPerson moves it.
					WriteRedeploy(arrOldid[i], olddom.ParentNode.Attributes["ID"].Value, (olddom.Attributes["CID"] == null ? "" : olddom.Attributes["CID"].Value), newid, isgo);
					//修改班级成员
					ModifyClassPerson(arrOldid[i], newid);      
				}
			}
			else
			{
				for (int i = 0; i < arrOldid.Length; i++)
				{
					// Reading classdoms.Count first fills the node list, so moving each FO out of
					// the class inside the loop does not shorten or skip it. Again the log call
					// comes before the move.
					XmlNodeList classdoms = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[@ID='" + arrOldid[i] + "']/FO");
					for (int j = 0; j < classdoms.Count; j++)
					{
						WriteRedeploy(classdoms[j].Attributes["ID"].Value, arrOldid[i], (classdoms[j].Attributes["CID"] == null ? "" : classdoms[j].Attributes["CID"].Value), newid, isgo);
						//修改班级成员
						ModifyClassPerson(classdoms[j].Attributes["ID"].Value, newid);
					}
				}
			}
			// Crowd totals are recounted only when members leave all classes. The crowd document
			// must already be loaded, since UpdateCrowdInfo does not load it.
			if(newid == "0")
			{
				//更新人群信息
			    UpdateCrowdInfo();
			}
			// Both documents are saved on every call rather than left to the caller.
			DomDataBase.instance().Save("Redeploy");
			DomDataBase.instance().Save("Class");
		}

		/// <summary>
		/// 写变动日志
		/// </summary>
		/// <param name="strID">成员ID</param>
		/// <param name="strClassid">原班级ID</param>
		/// <param name="strCrowdid">人群ID</param>
		/// <param name="newClassid">新班级ID</param>
		/// <param name="strType">操作类型（调班，升班，毕业，离园）</param>
		/// <returns></returns>
		public static void WriteRedeploy(string strID, string strClassid, string strCrowdid, string newClassid, string strType)
		{
			//加载变动文件
			if (DomDataBase.instance().domDB["Redeploy"] == null)
			{
				LoadXmlDom("Redeploy");
			}
			// The Redeploy document holds one FO per member, a copy of its Class FO taken at the
			// first logged change. Each change adds an RE child under it whose ID is the current
			// date in yyyy-MM-dd form.
			XmlNode olders = ((XmlDocument)DomDataBase.instance().domDB["Redeploy"]).SelectSingleNode("//FO[@ID='" + strID + "']");

			//查找成员旧数据
			XmlNode olddom = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + strID + "']");
			// Members not found in Class, or without a BDAY attribute, are not logged at all;
			// callers still go on to move or remove them.
			if (olddom == null || (olddom != null && olddom.Attributes["BDAY"] == null))
			{
				return;  
			}
			if (olders == null)
			{
				// ImportNode with deep set to true copies the member's attributes and children
				// into the Redeploy document, and the copy is appended under its FK root.
				olders = ((XmlDocument)DomDataBase.instance().domDB["Redeploy"]).ImportNode(olddom, true);
				((XmlDocument)DomDataBase.instance().domDB["Redeploy"]).SelectSingleNode("//FK").AppendChild(olders);
			}

			//查找变动后新数据

			XmlNode newMember = CreateNewNode("Redeploy", "RE", DateTime.Now.ToString("yyyy-MM-dd"), null);
			
			olders.AppendChild(newMember);
			// An empty crowd id is stored as "Updefault", and that value is also used for the
			// crowd name lookup, where a missing crowd gives an empty CRNAME.
			strCrowdid = (strCrowdid.Length == 0 ? "Updefault" : strCrowdid);
			SetAttribute(newMember, "CRID", strCrowdid);

			if (DomDataBase.instance().domDB["crowd"] == null)
			{
				LoadXmlDom("crowd");
			}

			XmlNode newCrowd = ((XmlDocument)DomDataBase.instance().domDB["crowd"]).SelectSingleNode("//FO[@ID='" + strCrowdid + "']");
			SetAttribute(newMember, "CRNAME", newCrowd == null ? "" : newCrowd.Attributes["NA"].Value);
			// A real target class records its id and name. Target "0" records an empty NCLID and
			// NCLNAME unless the type is "4", which leaves both attributes off the entry.
			if (newClassid != "0")
			{
				XmlNode newClass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//KI[@ID='" + newClassid + "']");
				SetAttribute(newMember, "NCLID", newClassid);
				SetAttribute(newMember, "NCLNAME", newClass.Attributes["NA"].Value);
			}
            else if (strType != "4")
            {
                SetAttribute(newMember, "NCLID", "");
                SetAttribute(newMember, "NCLNAME", "");
            }
            SetAttribute(newMember, "CLID", strClassid);
			// CLNAME comes from the member's current parent in the Class tree, so this must run
			// before ModifyClassPerson moves the member.
			SetAttribute(newMember, "CLNAME", olddom.ParentNode.Attributes["NA"].Value);
			SetAttribute(newMember, "OPT", strType);
            if (strType == "1" || strType == "2")
            {
                setImmunityRedeploy(strID, "");
            }

		}
		/// <summary>
		/// 修改班级成员在Class.xml中节点（调班，毕业，离园，小孩升班）
		/// </summary>
		/// <param name="strID">班级成员ID</param>
		/// <param name="strNewid"></param>
		/// <returns></returns>
		public static void ModifyClassPerson(string strID, string strNewid)
		{
			XmlNode olddom = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//FO[@ID='" + strID + "']");

			// Moving a member to the class it is already in does nothing. Otherwise AppendChild
			// detaches the member from its old class and adds it as the target's last child, and
			// target "0" deletes it from the tree.
			if (olddom.ParentNode.Attributes["ID"].Value == strNewid)
			{
				return;
			}
			if (strNewid != "0")
			{
				XmlNode newClass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//KI[@ID='" + strNewid + "']");
				newClass.AppendChild(olddom);
			}
			else
			{
				olddom.ParentNode.RemoveChild(olddom);
			}
		}
		/// <summary>
		/// 更新人群信息（人数，性别比，平均年龄）
		/// </summary>
		public static void UpdateCrowdInfo()
		{

			// The crowd document must already be loaded. Each crowd FO gets its QU, PR and AG
			// children rewritten from the members of classes that pass GetExcePath("0", 0). Any
			// exception ends the loop without notice, and the crowd document is saved either way.
			XmlNodeList nodelist = ((XmlDocument)DomDataBase.instance().domDB["crowd"]).SelectNodes("//FO");
			try
			{
				foreach (XmlNode node in nodelist)
				{
					string attrSql = string.Empty;
					string manSql = "[@SEX='男']";
					string CRID = node.Attributes["ID"].Value;
					// A crowd of type "选择添加成员" counts only members whose CID is this crowd's ID;
					// any other type counts every member in those classes.
					if (node.Attributes["TYPE"].Value == "选择添加成员")
					{
						attrSql = "[@CID='" + CRID + "']";
						manSql = "[@CID='" + CRID + "' and @SEX='男']";
					}
					XmlNodeList allCount = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[" + GetExcePath("0", 0) + "]/FO" + attrSql);
					node.SelectSingleNode("QU").InnerText = allCount.Count.ToString();
					int manCount = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[" + GetExcePath("0", 0) + "]/FO" + manSql).Count;
					// The second figure passed to Function.getBili is the total minus the men, so
					// members with no SEX or another value count on that side.
					node.SelectSingleNode("PR").InnerText = Function.getBili(manCount, (allCount.Count - manCount), false);
					//年龄
					double allDay = 0;
					foreach (XmlNode cNode in allCount)
					{
						if (cNode.Attributes["BDAY"] == null)
						{
							continue;
						}
						string birDay = cNode.Attributes["BDAY"].Value;
						if (Function.IsDate(birDay))
						{
							// Members without a parsable BDAY add zero days but still count in the
							// divisor below.
							allDay += (DateTime.Now - DateTime.Parse(birDay)).TotalDays;
						}
					}
					if (allCount.Count != 0)
					{
						// AG holds a date, not a number of years: today minus the average age in
						// days. Example: two members aged 1000 and 2000 days give 3000 / 2 = 1500,
						// so AG is the date 1500 days before today. "0" is written when no member
						// matches or none has a usable birthday.
						if (allDay == 0)
							node.SelectSingleNode("AG").InnerText = "0";
						else
							node.SelectSingleNode("AG").InnerText = DateTime.Now.AddDays(-1 * allDay / allCount.Count).ToString("yyyy-MM-dd");
					}
					else
					{
						node.SelectSingleNode("AG").InnerText = "0";
					}

				}
			}
			catch (Exception)
			{
			}
			DomDataBase.instance().Save("crowd");

		}
		/// <summary>
		/// 获取班级树结构
		/// </summary>
		/// <param name="type">类型</param>
		/// <returns>班级信息</returns>
		public static string GetClass(string type)
		{
			//多媒体通知
			//用于  增加班级通知
			//申请中请求班级数据
			if (DomDataBase.instance().domDB["Class"] == null)
			{
				LoadXmlDom("Class");
			}
			// Type "3" lists every KI directly under FK; other types keep only the classes that
			// pass the GetExcePath("0", 0) filter.
			XmlNodeList subClass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FK/KI" + (type == "3" ? string.Empty : "[" + GetExcePath("0", 0) + "]"));
			StringBuilder className = new StringBuilder();
			// Type "1" returns name Sp.s4 id pairs joined by Sp.s5, with the trailing separator
			// cut off. Every other type returns a literal such as [['A','1'],['B','2']], or "[]"
			// when there are no classes.
			if (type == "1")
			{
				for (int i = 0; i < subClass.Count; i++)
				{
					className.Append(subClass[i].Attributes["NA"].Value + Sp.s4 + subClass[i].Attributes["ID"].Value + Sp.s5);
				}
				if (subClass.Count != 0)
				{

					return className.Remove(className.Length - Sp.s5.Length, Sp.s5.Length).ToString();
				}
				return "";
			}
			for (int i = 0; i < subClass.Count; i++)
			{
				className.Append("['" + subClass[i].Attributes["NA"].Value + "','" + subClass[i].Attributes["ID"].Value + "'],");
			}
			if (subClass.Count != 0)
			{

				return "[" + className.Remove(className.Length - 1, 1).ToString() + "]";
			}
			return "[]";
		}
        //得到所有班级(包括班班通对应班级)，主要用于批量设置学年学历
        public static string GetClassGrade()
        {
            //多媒体通知
            //用于  增加班级通知
            //申请中请求班级数据
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            // Only classes with no EXCE attribute or with EXCE '0' are listed, each as [name, id,
            // grade], with an empty grade when the attribute is missing.
            XmlNodeList subClass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FK/KI[(not(@EXCE) or @EXCE = '0')]");
            StringBuilder className = new StringBuilder();
            for (int i = 0; i < subClass.Count; i++)
            {
                className.Append("['" + subClass[i].Attributes["NA"].Value + "','" + subClass[i].Attributes["ID"].Value + "','" + ((subClass[i].Attributes["grade"] != null) ? subClass[i].Attributes["grade"].Value : "") + "'],");
            }
            if (subClass.Count != 0)
            {

                return "[" + className.Remove(className.Length - 1, 1).ToString() + "]";
            }
            return "[]";
        }

        //批量设置学年学历
        public static string submitgrade(string strclass)
        {
            /*
             * <FK>
            <KI ID ="1" grade="高班">
            <KI ID ="11">
             * **/
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class"); 
            }
            // Entries are split on Sp.s2, and each entry on Sp.s1 into a class id and the grade to
            // store on that KI. The document is saved once, after all entries.
            string[] arrclass = strclass.Split(new string[] { Sp.s2 }, StringSplitOptions.None);
            foreach(string tclass in arrclass){
                string[] tgrade = tclass.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
                XmlNode subClass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectSingleNode("//KI[@ID='" + tgrade[0] + "']");
                SetAttribute(subClass, "grade", tgrade[1]);
                
            }
            DomDataBase.instance().Save("Class");
            return "1";
        }

        //得到移动考勤班级
        public static string GetListOfClass(string classtype)
        {
            // classtype names any DOM that is loaded or can be loaded. Every KI directly under FK
            // is listed, without the EXCE filter used elsewhere.
            if (DomDataBase.instance().domDB[classtype] == null)
            {
                LoadXmlDom(classtype);
            }
            XmlNodeList subClass = ((XmlDocument)DomDataBase.instance().domDB[classtype]).SelectNodes("//FK/KI");
            StringBuilder classname = new StringBuilder();
            for (int i = 0; i < subClass.Count; i++)
            {
                classname.Append("['" + subClass[i].Attributes["NA"].Value + "','" + subClass[i].Attributes["ID"].Value + "'],");
            }
            if (subClass.Count != 0)
            {

                return "[" + classname.Remove(classname.Length - 1, 1).ToString() + "]";
            }
            return "[]";
        }
        //通过人群获班级
        public static string GetCrowdClass(string strCrowdID)
		{
			if (DomDataBase.instance().domDB["crowd"] == null)
			{
				LoadXmlDom("crowd");
			}
			if (DomDataBase.instance().domDB["Class"] == null)
			{
				LoadXmlDom("Class");
			}
			XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["crowd"]).SelectSingleNode("//FO[@ID='" + strCrowdID + "']");
			XmlNodeList subClass;
			// A crowd of type "所有成员" returns every KI at any depth. Other crowds return only
			// classes holding at least one FO whose CID equals the crowd id. Output is name Sp.s3
			// id pairs joined by Sp.s2, or "" when nothing matches.
			if (node.Attributes["TYPE"].Value == "所有成员")
			{
				subClass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI");
			}
			else//选择添加成员
			{
				subClass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[FO[@CID='" + strCrowdID + "']]");
			}
			StringBuilder classname = new StringBuilder();
			for (int i = 0; i < subClass.Count; i++)
			{
				classname.Append(subClass[i].Attributes["NA"].Value + Sp.s3 + subClass[i].Attributes["ID"].Value + Sp.s2);
			}
			if (classname.Length == 0)
				return "";
			return classname.Remove(classname.Length - Sp.s2.Length, Sp.s2.Length).ToString();
		}

		/// <summary>
		/// 获取班级树结构
		/// </summary>
		/// <returns>班级信息封装数组</returns>
		public static string GetClassArrayFromXml()
		{
			// The Class document must already be loaded here. Every class that passes the filter
			// is returned as [id, name, "checked"].
			XmlNodeList subClass = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//FK/KI[" + GetExcePath("0", 0) + "]");
			String[][] classinfo = new String[subClass.Count][];
			for (int i = 0; i < subClass.Count; i++)
			{
				classinfo[i] = new String[3];
				classinfo[i][0] = subClass[i].Attributes["ID"].Value;
				classinfo[i][1] = subClass[i].Attributes["NA"].Value;
				classinfo[i][2] = "checked";
			}
			return CreateClassArray(classinfo);
		}
		/// <summary>
		/// 根据记录ID获取班级结构
		/// </summary>
		/// <param name="RecordId">记录ID</param>
		/// <returns>班级信息封装数组</returns>
		public static string GetClassArrayFromAccess(string RecordId)
		{
			// Ids starting with "Mh" read from MedicalHis and all others from PhysicalHis; the
			// prefix test is case-sensitive here, unlike in GetMemberbyRecord.
			string strName = RecordId.StartsWith("Mh") ? "MedicalHis" : "PhysicalHis";
			XmlNode recordNode = ((XmlDocument)DomDataBase.instance().domDB[strName]).SelectSingleNode("//FO[@ID='" + RecordId + "']");
			String[][] classinfo = null;
			// With no stored record, or a record without class children, the class list comes from
			// GetRecordClasses and every row is checked. Otherwise the stored children are used,
			// and only those with SELECT="false" come back unchecked.
			if (recordNode == null || recordNode.ChildNodes.Count == 0)
			{
				String[][] classRecord = GetRecordClasses(RecordId, 0);
				classinfo = new String[classRecord.Length][];
				for (int i = 0; i < classRecord.Length; i++)
				{
					classinfo[i] = new String[3];
					classinfo[i][0] = classRecord[i][0].ToString();
					classinfo[i][1] = classRecord[i][1].ToString();
					classinfo[i][2] = "checked";
				}
			}
			else
			{
				classinfo = new String[recordNode.ChildNodes.Count][];
				for (int i = 0; i < recordNode.ChildNodes.Count; i++)
				{
					classinfo[i] = new String[3];
					classinfo[i][0] = recordNode.ChildNodes[i].Attributes["ID"].Value;
					classinfo[i][1] = recordNode.ChildNodes[i].Attributes["NA"].Value;
					classinfo[i][2] = recordNode.ChildNodes[i].Attributes["SELECT"] != null && recordNode.ChildNodes[i].Attributes["SELECT"].Value == "false" ? "false" : "checked";//已有设置（因为有记录没填全）
				}
			}
			return CreateClassArray(classinfo);
		}

		/// <summary>
		/// 创建班级数组
		/// </summary>
		public static string CreateClassArray(string[][] classArray)
		{
			StringBuilder classInfo = new StringBuilder();
			// Null or empty input gives "[]". Each row must have at least three entries, and only
			// the first three are written, as ['id','name','state'].
			if (classArray == null || classArray.Length == 0)
			{
				return "[]";
			}
			for (int i = 0; i < classArray.Length; i++)
			{
				classInfo.Append("['" + classArray[i][0] + "','" + classArray[i][1] + "','" + classArray[i][2] + "'],");
			}
			return "[" + classInfo.Remove(classInfo.Length - 1, 1).ToString() + "]";
		}

		

		   //根据班级ID，查找班级信息以及班级子组信息
		/// <summary>
		/// 工作量统计使用 根据班级ID，查找班级信息以及班级子组信息
		/// </summary>
		/// <param name="strClassid">班级ID，只获取一个班级的子组信息(想获取多个班级子组信息用管理中方法)</param>
		/// <returns></returns>
		public static string GetMemberbyClass(string strClassid, string strMemberAttr, string strDay)
		{
			if (DomDataBase.instance().domDB["Class"] == null)
			{
				LoadXmlDom("Class");
			}
			StringBuilder result = new StringBuilder();

			string path = "//KI[@ID='" + strClassid + "']/FO";
            string frameNo = GetFrameNO();

			// Members are read in ascending numeric order of their NO attribute. Each iterator
			// node is re-parsed under a temporary SEL element so its attributes can be read as an
			// XmlNode through FirstChild.
			XPathNodeIterator iterator = Function.GetOrderData("Class", path, "@NO", XmlSortOrder.Ascending, XmlDataType.Number);
			while (iterator.MoveNext())
			{
				XmlNode temp = ((XmlDocument)DomDataBase.instance().domDB["Class"]).CreateElement("SEL");
				temp.InnerXml = iterator.Current.OuterXml;
				// When strDay is set, the age is computed at that day; otherwise at the current
				// date.
				String age = strDay.Length != 0 ? Function.GetAgeFromDate(temp.FirstChild.Attributes["BDAY"].Value, strDay) : Function.GetAge(temp.FirstChild.Attributes["BDAY"].Value);
                // For frames "5_3" and "5_1", members younger than 3, or whose JDAY sorts after
                // strDay, are left out. The comparison is ordinal on strings, so it orders dates
                // only when both use the same fixed-width format.
                if (frameNo == "5_3" || frameNo == "5_1")
                {
                    if (Function.DoubleParse(age) < 3 || temp.FirstChild.Attributes["JDAY"].Value.CompareTo(strDay) > 0)
                    {
						continue;
                    }
                }
				//结果显示：类型；班级ID;;班级姓名;;子组ID，姓名，性别，年龄和健康状态，体检日，住院信息；
                result.Append((temp.FirstChild.Name != (String)AppSystem.LastTagName["Class"] ? 1 : 0) + Sp.s4
					+ temp.FirstChild.Attributes[(String)AppSystem.IDLabel["Class"]].Value + Sp.s4 + Sp.s4
					+ temp.FirstChild.Attributes[(String)AppSystem.NameLabel["Class"]].Value + Sp.s4
					+ _getDetails(temp.FirstChild, null, strMemberAttr) + Sp.s5);
			}
			// Each record holds a 1 or 0 flag (1 when the element name is not the Class
			// LastTagName), then the ID, an empty field, the name and the _getDetails text,
			// separated by Sp.s4. Records are joined by Sp.s5, and the trailing separator is cut
			// here.
			if (result.Length != 0)
			{
				return result.Remove(result.Length - Sp.s5.Length, Sp.s5.Length).ToString();
			}
			return "";
		}


		/// <summary>
		/// 根据记录ID获取记录中成员信息
		/// </summary>
		/// <param name="recordid">记录ID</param>
		/// <returns>成员信息封装数组</returns>
		public static string GetMemberbyRecord(string recordid, string classid)
		{
			OleDbDataReader dr = null;
			// A "mh" prefix in any letter case selects MedicalRecord with column Medicalid;
			// anything else selects physicalRecord with Physicalid.
			string tableName = recordid.ToLower().StartsWith("mh") ? "MedicalRecord" : "physicalRecord";
			string columnName = (tableName == "MedicalRecord" ? "Medical" : "Physical") + "id";
			string strerr;
			StringBuilder sb = new StringBuilder("[");
			try
			{
				// Single quotes in both ids are doubled so they stay inside the SQL literals, and
				// a null classid becomes an empty string. Access evaluates sex='男' to -1 when
				// true, so ascending order lists those rows first within the same no.
				dr = AccessSQL.ExecuteReader("select pid, pname from " + tableName + " where " + columnName + "='" + recordid.Replace("'", "''") + "' and bid='" + (classid ?? "").Replace("'", "''") + "' order by [no] asc, sex='男' asc, bday asc ,age desc", out strerr);
				while (dr != null && dr.Read())
				{
					// Each row is written as [name, id], the reverse of the selected column order.
					sb.Append("['" + dr[1].ToString() + "', '" + dr[0].ToString() + "'],");
				}
				dr.Close();
				// With no rows, sb holds only "[", so nothing is removed and the result is "[]".
				// Any exception also yields "[]", and finally closes the reader if it is still
				// open.
				if (sb.Length > 1)
				{
					sb.Remove(sb.Length - 1, 1);
				}
				sb.Append("]");
				return sb.ToString();
			}
			catch (Exception)
			{
				return "[]";
			}
			finally
			{
				if (dr != null && (dr.IsClosed == false))
				{
					dr.Close();
					dr = null;
				}
			}
		}

		/// <summary>
		/// 班级成员排序
		/// </summary>
		/// <param name="DomName"></param>
		/// <param name="strKIClassid"></param>
		/// <param name="sorttype">1男女 2不分男女</param>
		public static void SortClassMember(string DomName, string strKIClassid, string sorttype)
		{
			XmlDocument odom = (XmlDocument)DomDataBase.instance().domDB[DomName];
            // The union selects every KI nested under the class with this ID, or under an FK with
            // that ID. When there are none, the class is a leaf and is sorted by itself.
            XmlNodeList AllClass = odom.SelectNodes("//FK//KI[@ID='" + strKIClassid + "']//KI | //FK[@ID='" + strKIClassid + "']//KI");

            if (AllClass.Count == 0)//当为叶子班级的情况下
            {
                AllClass = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectNodes("//FK//KI[@ID='" + strKIClassid + "']");
            }
            try
            {
                string[] xpaths;
                string otherorderby;
                XmlDataType datatype;
                if (DomName == "Class")
                {
                    // Sort type "1" orders boys, then girls, then the rest, each group by birthday. Otherwise all
                    // members are sorted together. Other DOMs sort by name as text.
                    xpaths = sorttype == "1" ? new string[] { "//FK//KI[@ID='{0}']/FO[@SEX='男']", "//FK//KI[@ID='{0}']/FO[@SEX='女']", "//FK//KI[@ID='{0}']/FO[not(@SEX='男') and not(@SEX='女')]" } : new string[] { "//FK//KI[@ID='{0}']/FO" };
                    // Class members sort by BDAY with the dashes stripped and the result compared
                    // as a number, so yyyy-MM-dd becomes yyyyMMdd and the oldest member comes
                    // first.
                    otherorderby = "translate(@BDAY,'-','')";
                    datatype = XmlDataType.Number;
                }
                else
                {
                    xpaths = new string[] { "//FK//KI[@ID='{0}']/FO" };
                    otherorderby = "@NA";
                    datatype = XmlDataType.Text;
                }
                bool needsetno = false;
                foreach (XmlNode node in AllClass)
                {
                    string nodeid = node.Attributes["ID"].Value;
                    // newChild is a detached scratch KI that collects the members in sorted order.
                    XmlNode newChild = CreateNewNode(DomName, "KI", nodeid, null);
                    #region 成员排序
                    XmlNode dom = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectSingleNode("//FK//KI[@ID='" + nodeid + "']");
                    if (dom != null)
                    {
                        for (int i = 0; i < xpaths.Length; i++)
                        {
                            XPathNodeIterator result = Function.GetOrderData(DomName, String.Format(xpaths[i], nodeid), otherorderby, XmlSortOrder.Ascending, datatype);
                            while (result.MoveNext())
                            {
                                XmlNode dustman = ((XmlDocument)DomDataBase.instance().domDB[DomName]).CreateElement("FO");
                                dustman.InnerXml = result.Current.OuterXml;
                                // The sorted iterator yields nodes that are re-parsed only to read
                                // the ID. The live FO with that ID is then found in dom, and
                                // AppendChild moves it into newChild.
                                XmlNode man = dom.SelectSingleNode("FO[@ID='" + dustman.FirstChild.Attributes["ID"].Value + "']");
                                newChild.AppendChild(man);
                                if (DomName == "Class")
                                {
                                    if (!needsetno)//没有需要重排学号，则判断班级是否存在学号
                                    {
                                        // needsetno becomes true once any Class member has a
                                        // non-empty NO. In that case every class in the tree is
                                        // renumbered by SetClassNo after sorting.
                                        if (man.Attributes["NO"] != null)
                                        {
                                            if (man.Attributes["NO"].Value != "")
                                                needsetno = true;
                                        }
                                    }
                                }
                            }
                        }
                        // The class content is replaced only when members were collected, so a
                        // class with no FO keeps what it had. When it is replaced, only the
                        // collected FO elements remain inside it.
                        if (newChild.ChildNodes.Count > 0)
                        {
                            dom.InnerXml = newChild.InnerXml;
                        }
                    }
                    #endregion
                }
                if (DomName == "Class")
                {
                    if (needsetno)
                    {
                        SetClassNo();
                    }
                }

               
			}
			catch (Exception )
			{
			}
			// Exceptions above are ignored and the DOM is saved regardless, keeping whatever part
			// of the sort completed.
			DomDataBase.instance().Save(DomName);
			
		}
		/// <summary>
		/// 生成学号
		/// </summary>
		/// <returns>1成功0失败</returns>
		public static string SetClassNo()
		{
			// Numbers run over every KI in document order, with the class position i + 1 as
			// rownum, so classes without members count too.
			XmlNodeList KIList = ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI");
			try
			{
				for (int i = 0; i < KIList.Count; i++)
				{
					XmlNode cNode = KIList[i];
					XmlNodeList foList = cNode.SelectNodes("FO");
					if (foList.Count > 0)
					{
						string birday = foList[0].Attributes["BDAY"].Value;
						string age = Function.GetAge(birday);
						int showyear = int.Parse(age.Split('.')[0]);
						// The year part is this year, plus the years the first member has left
						// before age 6 (none from 6 on), plus one from September on. Example: in
						// year Y, in October, with a first member aged 4 in the third KI, showyear
						// = Y + 2 + 1, and numbering starts at (Y + 3) * 10000 + 301, then 302,
						// 303 for the next members.
						showyear = (DateTime.Now.Year) + (showyear > 6 ? 0 : 6 - showyear) + (DateTime.Now.Month < 1 || DateTime.Now.Month >= 9 ? 1 : 0);
						int rownum = i + 1;
						Decimal no = decimal.Parse((showyear * 10000 + rownum * 100 + 1).ToString()); ;
						foreach (XmlNode nNode in foList)
						{
							// Every member must already have a NO attribute. A missing one throws
							// and the method returns "0" without saving, though classes already
							// handled keep their new numbers in memory.
							nNode.Attributes["NO"].Value = no.ToString();
							no++;
						}
					}
				}
				DomDataBase.instance().Save("Class");
				return "1";
			}
			catch (Exception)
			{
				return "0";
			}
		}

		/// <summary>
		/// 获取班级平均年龄
		/// </summary>
		/// <returns>根据班级ID、年龄从大到小排序的字符串</returns>
		public static string GetClassAge()
		{
			String DomName = "Class";
			if (DomDataBase.instance().domDB["Class"] == null)
			{
				LoadXmlDom("Class");
			}
			else //同步：有时信息另外的地方加了，Doms中没有保存
			{
				DomDataBase.instance().Save("Class");
			}
			StringBuilder result = new StringBuilder();
			try
			{
				XmlNodeList eles = ((XmlDocument)DomDataBase.instance().domDB[DomName]).SelectNodes("//KI[" + GetExcePath("0",0) + "]");
				for (int i = 0; i < eles.Count; i++)
				{
					//所在班级人群
					XmlNodeList childeles = eles[i].SelectNodes("FO");
					if (childeles.Count == 0)
					{
						SetAttribute(eles[i], "AGE", "0");
					}
					else
					{
						double aa = 0;
						for (int j = 0; j < childeles.Count; j++)
						{
							String age = Function.GetAge(childeles[j].Attributes["BDAY"].Value);
							aa += Function.getAgeMonth(age);
						}
						// AGE is the average age written as years.months, not as a decimal of
						// years. For total months aa over n members it is floor(aa / 12n) years
						// plus the remaining months divided by 100n. Example: two members
						// totalling 100 months give 4 + 4/200, so "4.02", that is 4 years 2 months
						// on average.
						SetAttribute(eles[i], "AGE", aa == 0 ? "0" : (Math.Floor((double)aa / (childeles.Count * 12)) + ((aa % (childeles.Count * 12)) / (childeles.Count * 100))).ToString("F2"));
					}
				}

				// Classes are then listed by AGE in descending numeric order as id Sp.s3 age pairs
				// joined by Sp.s2. The AGE attributes stay on the KI nodes, and an exception
				// returns what was built so far.
				XPathNodeIterator iterator = Function.GetOrderData(DomName, "//KI[" + GetExcePath("0",0) + "]", "@AGE", XmlSortOrder.Descending, XmlDataType.Number);
				while (iterator.MoveNext())
				{
					XmlNode dd = ((XmlDocument)DomDataBase.instance().domDB[DomName]).CreateElement("SEL");
					dd.InnerXml = iterator.Current.OuterXml;
					result.Append(dd.FirstChild.Attributes["ID"].Value + Sp.s3 + dd.FirstChild.Attributes["AGE"].Value + Sp.s2);
				}
			}
			catch (Exception)
			{
			}
			if (result.Length != 0)
			{
				result.Remove(result.Length - Sp.s2.Length, Sp.s2.Length);
			}
			return result.ToString();
		}
		#endregion
	}
}

/*
 * Returns the text of a browser-side script when the requested url names WbCSharp.js, and an empty
 * string for any other url; the C# side never runs the script, only hands it back. In the page,
 * reports to the host go through j2cAction, which flattens a command name and its arguments into
 * one string for window.external.PassRuleParams. The upload entry point picks a chain of Ext.Ajax
 * requests by urltype, and each step starts the next from its callback, so the order of server
 * calls is fixed by that nesting. The chains report their numeric outcome from Anerequest back to
 * the host through WbCallback or WbWsbjCallback.
 */
using System;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 响应脚本生成的请求
    /// 调用方式 window.external.PassRuleParams('带命令宏的字符串');
    /// </summary>
    public static partial class js2cFunctions
    {
        /// <summary>
        /// 得到js代码
        /// </summary>
        public static string getrescontent(string url)
        {
            // Stays empty for any url that does not ask for the script, and that empty string is
            // what the caller receives.
            string strjsContent = string.Empty;
            #region WbCSharp
            // Only a url that contains WbCSharp.js somewhere, in this exact case, gets the script.
            // A null url throws here.
            if (url.IndexOf("WbCSharp.js") >= 0)
            {
                #region 输出js内容
                // The script is held in a C# verbatim string, so every "" in it reaches the
                // browser as a single double quote. Single quotes pass through unchanged, and a
                // lone double quote would end the C# string.
                strjsContent = @"window.j2cAction = function()
{
    if(j2cAction.arguments.length<1)
        return;
    var str=j2cAction.arguments[0];
    for(var ii=1; ii<j2cAction.arguments.length; ii++)
    {
        str+=(ii==1 ? '$#$' : '@#@') + j2cAction.arguments[ii];
    }
    window.external.PassRuleParams(str);
};
var WbCSharp=
{
    Wbloadfinish:function(){
        if(Config.loginUser){j2cAction(""Wbloadfinish"",Config.loginUser.domainId||"""",Config.loginUser.domainName||"""",Config.loginUser.fullName||"""");}else j2cAction(""Wbloadfinish"","""","""","""");
    },
    Wbloadnoconnect:function(){
        j2cAction(""Wbloadnoconnect"");
    },
    CheckWbUrlIsExists:function(bname,iframename,url){
        j2cAction('CheckWbUrlIsExists',bname,iframename||"""",url);
        return window.ResultString;
    },
    WbCallback : function(ty,strID,barcode,name,gender,birthday,id,did)
    {
        j2cAction(""WbCallback"",ty,strID,barcode||"""",name||"""",gender||"""",birthday||"""",id||"""",did||"""");
    },  
    WbWsbjCallback : function(no,ty,strID,mephid,fid,id)
    {
        j2cAction(""WbWsbjCallback"",no,ty,strID,mephid,fid||"""",id||"""");
    },  
    setDangan:function(strID,httpbref,objdata2,strcreateModule,re2){
        var jsonObj={
            ""id"":null,""personId"":null,""motherPersonId"":null,""fatherPersonId"":null
            ,""createModule"":strcreateModule||""1000""
            ,""status"":""1""
            ,""isFrail"":null,""isDead"":null,""anemiaStatus"":null,""ricketsStatus"":null
            ,""malnutritionStatus"":null,""obesityStatus"":null,""naturalHeartStatus"":null,""naturalHipStatus"":null
            ,""hearingScreeningStatus"":null,""hvFinalResult"":null,""hvNeedFlag"":null,""hvBeginFlag"":null,""isSchoolPe"":null
            ,""badyVisitStatus"":null
            ,""name"":"""",""genderText"":"""",""gender"":""""
            ,""regDate"":""""//建册日期 用入托日期 没有则用当前日期new Date().formatExtend(""yyyy-MM-dd"")
            ,""birthday"":""""
            ,""manageType"":""1""//1集体 2散居   
            ,""psnId"":re2.id
            ,""birthCardId"":null
            ,""barCode"":re2.barcode
            ,""certNo"":null,""highRiskStatus"":""99""
            ,""regProvince"":""1""
            ,""regCity"":null,""regDetail"":null
            ,""regAddress"":""""//北京 户籍住址：
            ,""disabilityStatus"":""99""
            ,""persentProvince"":""1""
            ,""persentCity"":null,""persentDetail"":null
            ,""persentAddress"":""""//北京 现住址：
            ,""draft"":""99""
            ,""manageOrg"":Config.loginUser.domainName
            ,""manageOrgId"":Config.loginUser.domainId
            ,""ownOrgName"":null,""ownOrg"":null
            ,""fatherName"":null,""fatherBirthday"":null,""fatherOccupationText"":null,""fatherOccupation"":null,""fatherDegreeEducationText"":null
            ,""fatherDegreeEducation"":null,""fatherContactPhone"":null
            ,""motherName"":null,""motherBirthday"":null,""motherOccupationText"":null,""motherOccupation"":null,""motherCertNo"":null
            ,""motherDegreeEducationText"":null,""motherDegreeEducation"":null,""motherContactPhone"":null
            ,""contactPerson"":null,""contactPersonName"":null,""contactPersonPhone"":null,""babyAmount"":null,""deliveryNum"":null
            ,""dateOutHospital"":null,""midwiferyOrgName"":null,""partnerPersentOrgId"":null,""pregnancyDiseaseOther"":null
            ,""birthGestationalWeeks"":null,""birthWeight"":null,""birthHeight"":null
            ,""cerebralBleedingStatus"":""1"",""birthTraumaStatus"":""1""
            ,""birthNum"":""1"",""congenitalMalformationStatus"":""1"",""congenitalMalformation"":null,""deliveryMode"":""1"",""suffocationStatus"":""1""
            ,""oneScreeningNumber"":null,""fiveScreeningNumber"":null,""tenScreeningNumber"":null,""allergicHistory"":null,""childDisease"":null
            ,""throughScreeningNumber"":null,""notthroughScreeningNumber"":null,""geneticDisease"":null,""monthCount"":45,""changeStatus"":""99""
        };
        jsonObj=Ext.apply(jsonObj,objdata2);
        if(!jsonObj.regDate){
            jsonObj.regDate=new Date().formatExtend(""yyyy-MM-dd"");
        }
        var url=httpbref+""/mchs/app/chrecords/"";
        WbCSharp.Anerequest(url,jsonObj,objdata2.id?""PUT"":""POST"",3,function(ty3,re3){
            if(ty3==1&&re3){//档案 re3:档案id
                WbCSharp.WbCallback(ty3,strID,re2.barcode,re2.name,re2.gender,re2.birthday,re2.id,re3);
            }else{//档案建立不成功
                WbCSharp.WbCallback(ty3,strID,re2.barcode,re2.name,re2.gender,re2.birthday,re2.id,objdata2.id||"""");
            }
        });
    },
    settooth:function(strID,httpbref,objdata,objdata2,mephid){
    //牙示 ,id,""toothNumber"":""20"",""cariesNumber"":""1"",""correctionCariesNumber"":""1""
        var url=httpbref+""/mchs/app/chpreventcavitieses/getObjForJson/save"";
        var jsonObj={""id"":null,""childId"":objdata2.childId,""dateCreated"":null
            ,""personId"":null
            ,""operatorOrg"":Config.loginUser.domainName,""operatorId"":Config.loginUser.id,""operator"":Config.loginUser.fullName
            ,""operatorOrgId"":Config.loginUser.domainId
            ,""toothLu1"":""2"",""toothLu2"":""2"",""toothLu3"":""2"",""toothLu4"":""2"",""toothLu5"":""2""
            ,""toothLd1"":""2"",""toothLd2"":""2"",""toothLd3"":""2"",""toothLd4"":""2"",""toothLd5"":""2""
            ,""toothRu1"":""2"",""toothRu2"":""2"",""toothRu3"":""2"",""toothRu4"":""2"",""toothRu5"":""2""
            ,""toothRd1"":""2"",""toothRd2"":""2"",""toothRd3"":""2"",""toothRd4"":""2"",""toothRd5"":""2""
            ,""toothNumber"":""20"",""cariesNumber"":""0"",""correctionCariesNumber"":""0""
            ,""childName"":objdata2.name,""birthday"":objdata2.birthday
            ,""checkDate"":new Date().formatExtend(""yyyy-MM-dd"")            
            ,""controlMethods"":null,""opDoctor"":Config.loginUser.fullName
            ,""psnId"":objdata2.person//成员id
        };
        jsonObj=Ext.apply(jsonObj,objdata);
        WbCSharp.Anerequest(url,jsonObj,objdata.id?""PUT"":""POST"",0,function(ty,re){
            if(ty==1&&re){//牙示后体检
                objdata.id=re.id;
                WbCSharp.setTj(strID,httpbref,objdata,objdata2,mephid);
            }else{//牙示失败 后边不再进行
                WbCSharp.WbWsbjCallback(2,ty,strID,mephid);
            }
        });
    },
    setTjjc:function(strID,httpbref,objdata,objdata2,mephid){//体检列表 检查是否存在对应日期的体检
        var url=httpbref+""/mchs/app/chpeinfoes/query"";
        var jsonObj={""childid"":objdata2.chId,""checkType"":""3"",""operatorOrgId"":Config.loginUser.domainId};
        WbCSharp.Anerequest(url,jsonObj,""POST"",4,function(ty,re){
            if(ty==1&&re){//
                for(var ii=0;ii<re.length;ii++){
                    if(re[ii].checkType==jsonObj.checkType&&re[ii].checkDate&&new Date(re[ii].checkDate).formatExtend(""yyyy-MM-dd"")==objdata2.checkDate){
                        objdata2.id=re[ii].id;
                        break;
                    }
                }
                if(objdata&&objdata.toothNumber&&objdata.toothLu1){//存在牙示
                    WbCSharp.settooth(strID,httpbref,objdata,objdata2,mephid);
                }else{
                    WbCSharp.setTj(strID,httpbref,objdata,objdata2,mephid);
                }
            }else if(ty==1){
                objdata2.id=null;
                if(objdata&&objdata.toothNumber&&objdata.toothLu1){//存在牙示
                    WbCSharp.settooth(strID,httpbref,objdata,objdata2,mephid);
                }else{
                    WbCSharp.setTj(strID,httpbref,objdata,objdata2,mephid);
                }
            }else{//得到对应体检id失败 后边不再进行
                WbCSharp.WbWsbjCallback(3,ty,strID,mephid);
            }
        });
    },
    setTj:function(strID,httpbref,objdata,objdata2,mephid){
        var url=httpbref+""/mchs/app/chpeinfoes/"";
        var jsonObj={
            ""id"":null,""childId"":''//个人档案id objdata2.childId
            ,""checkType"":""3""
            ,""detailType"":""3""//3-6
            ,""manageType"":""1""// 
            ,""gender"":""1""
            ,""regDate"":""""//建册日期
            ,""person"":''//成员id
            ,""name"":''//姓名
            ,""genderName"":""""
            ,""birthday"":''
            ,""checkDate"":""""//体检日期
            ,""ageYear"":3//实足年龄：岁 
            ,""ageMonth"":1//月 
            ,""monthCount"":37//月数
            ,""checkAgeType"":""1""//本次体检属于3岁体检     4岁体检     5岁体检     6岁体检     其他体检  
            ,""checkOrg"":Config.loginUser.domainName
            ,""checkOrgId"":Config.loginUser.domainId
            ,""weight"":0,""height"":0
            ,""weightAgeType"":""1""
            ,""heightAgeType"":""1""
            ,""weightHeightType"":""1""	//5下   4 中下    3中    2中上    1上 
            ,""obesityValue"":""""//肥胖度评价 ：
            ,""bmi"":0//BMI值 ：
//            ,""complexion"":""1""//面色
            ,""skinStatus"":""1""//皮肤
            ,""skin"":""""//皮肤异常内容
//            ,""tonsil"":""1""//扁桃体	（—）    I°    II°    III° 
            ,""trachoma"":""1""//	沙眼：1无    +    ++    +++    
            ,""visionLeft"":""""//视力左
            ,""heartStatus"":""1""//心脏 1未见异常    2异常  
                ,""heartUnusualFactor"":""""//心脏异常内容
            ,""visionRight"":""""//视力右
            ,""lungsStatus"":""1""//肺脏：	1未见异常   2 异常
            ,""lung"":""""//肺脏异常内容
            ,""limbsStatus"":""1""//四肢： 	1未见异常   2 异常    
            ,""limbs"":""""
            ,""abdomenStatus"":""1"",""abdomen"":""""//	腹部：
            ,""gaitStatus"":""1"",""gait"":""""//步态：	未见异常    异常 
//            ,""hearingStatusLeft"":""1"",""hearingStatusRight"":""2""
            //,""screeningMethod"":[""1"",""2""]//听力筛查方法    1 听觉评估仪  2 OAE耳声发射   [""1"",""2""]
            ,""hearScreenStatus"":""99""//听力筛查 99未查 1已查    左耳听力 ：1通过    2未通过     ，右耳听力：通过    未通过     
            ,""oae"":""1""//OAE耳声发射  1 2  
            ,""mouthStatus"":""1"",""mouth"":""""//口腔： 	未见异常    异常    
            ,""toothNumber"":objdata.toothNumber||""0"",""cariesNumber"":objdata.cariesNumber||""0""
            ,""toothId"":objdata.id||null,""correctionCariesNumber"":objdata.correctionCariesNumber||""0""
            ,""hemoglobinValue"":""""//血红蛋白值
            ,""oxygenSaturationHand"":null//经皮测氧饱和度
            ,""oxygenSaturationFoot"":null,""physicalOther"":""""
            ,""pneumoniaNumber"":""""//肺炎 
            ,""diarrhea"":""""//腹泻 
            ,""traumaNumber"":""""//外伤
            ,""diseaseStatusOther"":""""
                ,""assessmentHealth"":""0""//健康
            ,""assessmentOtherContent"":""""//其他：
                ,""heartScreeningResult"":""1""//先天性心脏病可疑征象：1阴性   2 阳性  
            ,""heartSuspiciousNoteTypeName"":"""",""referralTo"":"""",""guidanceContent"":"""",""nextCheckDate"":"""",""checkDoctor"":Config.loginUser.fullName
            ,""chId"":null//个人档案id objdata2.childId
            ,""ageDay"":null
            ,""weightValue"":"""",""heightValue"":""""
            ,""headCircum"":null
            ,""manageDate"":""""//和体检日期一样
            ,""screenDiagPlace"":""3"",""ricketsSigns"":"""",""isFrail"":null,""heartSuspiciousNoteType"":""""
            ,""hipJointSuspiciousNoteType"":""""
            ,""guidance"":[""1"",""2"",""3"",""4"",""5"",""6"",""7""],""inSystem"":""1"",""ricketsFrail"":""99""
        };
        jsonObj=Ext.apply(jsonObj,objdata2);
        WbCSharp.Anerequest(url,jsonObj,objdata2.id?""PUT"":""POST"",0,function(ty,re){
            if(ty==1&&re){
                WbCSharp.WbWsbjCallback(3,ty,strID,mephid,objdata.id,re.chPeId);
            }else{
                WbCSharp.WbWsbjCallback(3,ty,strID,mephid,objdata.id);
            }
        });
    },
    setTzjc:function(strID,httpbref,objdata,objdata2,mephid){//体检列表 检查是否存在对应日期的体检
        var url=httpbref+""/mchs/app/pfmonitorrecords/query?start=0&limit=20"";
        var jsonObj={""childIdQ"":objdata2.childId};
        WbCSharp.Anerequest(url,jsonObj,""POST"",4,function(ty,re){
            if(ty==1&&re){//
                for(var ii=0;ii<re.length;ii++){
                    if(re[ii].dateMonitor==objdata2.dateMonitor){
                        objdata2.id=re[ii].id;
                        objdata2.dateCreate=re[ii].dateCreate;
                        break;
                    }
                }
                WbCSharp.setTz(strID,httpbref,objdata,objdata2,mephid);                
            }else if(ty==1){
                objdata2.id=null;
                WbCSharp.setTz(strID,httpbref,objdata,objdata2,mephid);
            }else{//得到对应体测id失败 后边不再进行
                WbCSharp.WbWsbjCallback(4,ty,strID,mephid);
            }
        });
    },
    setTz:function(strID,httpbref,objdata,objdata2,mephid){
        var url=httpbref+""/mchs/app/pfmonitorrecords/save"";
        var jsonObj0={""id"":null,""infantsSchoolBaseId"":null
            ,""childId"":null//个人档案id 
            ,""dateCreate"":"""",""checkOrgId"":""""
            ,""chJoinId"":""""
            ,""heightEhr"":""""
            ,""weightEhr"":""""
            ,""name"":"""",""gender"":"""",""birthday"":""""
            ,""dateMonitor"":""""//测定日期
            ,""ageYear"":"""",""ageMonth"":""""
            ,""height"":0
            ,""heightForAge"":""""
            ,""weight"":0,""weightForAge"":""""
            ,""shuttleRun"":"""",""shuttleRunScore"":""""//10米折返跑（秒）：
            ,""standinJump"":"""",""standinJumpScore"":""""//立定跳远（厘米）：
            ,""throwingTennis"":"""",""throwingTennisScore"":""""//网球掷远（米）
            ,""feetDance"":"""",""feetDanceScore"":""""//双脚持续跳（秒）：
            ,""sitReach"":"""",""sitReachScore"":""""//坐位体前屈（厘米）：
            ,""walkBalanceBeam"":"""",""walkBalanceBeamScore"":""""//走平衡木（秒）：
            ,""overallScore"":""""//总评分数：
            ,""overallLevel"":""""//	总体评级：
        };
        var jsonObj=Ext.apply(jsonObj0,objdata2);
        var url1=httpbref+""/mchs/app/pfmonitorrecords/score/1008"";
        var jsonObj1=Ext.apply(jsonObj,objdata);
        WbCSharp.Anerequest(url1,jsonObj1,""POST"",0,function(ty08,re08){
            if(ty08==1){//得到weightEhr值
                if(re08&&re08.b&&re08.b!=""null"")
                    objdata2.weightEhr=re08.b;
                url1=httpbref+""/mchs/app/pfmonitorrecords/score/1007"";
                WbCSharp.Anerequest(url1,jsonObj1,""POST"",0,function(ty07,re07){
                    if(ty07==1){////得到heightEhr值
                        if(re07&&re07.b)
                            objdata2.heightEhr=re07.b;
                        jsonObj=Ext.apply(jsonObj0,objdata2);  
                        if(!objdata2.id){
                            jsonObj.dateCreated="""";
                        }
                        WbCSharp.Anerequest(url,jsonObj,objdata2.id?""PUT"":""POST"",0,function(ty,re){
                            if(ty==1){
                                if(!objdata2.id){//因为成功不响应id 需要查询得到
                                    var url=httpbref+""/mchs/app/pfmonitorrecords/query?start=0&limit=20"";
                                    var jsonObj={""childIdQ"":objdata2.childId};
                                    WbCSharp.Anerequest(url,jsonObj,""POST"",4,function(ty2,re2){
                                        if(ty2==1&&re2){//
                                            for(var ii=0;ii<re2.length;ii++){
                                                if(re2[ii].dateMonitor==objdata2.dateMonitor){
                                                    objdata2.id=re2[ii].id;
                                                    break;
                                                }
                                            }
                                            WbCSharp.WbWsbjCallback(4,ty,strID,mephid,'',objdata2.id);               
                                        }else{// 
                                            WbCSharp.WbWsbjCallback(4,ty,strID,mephid);
                                        }
                                    });
                                }else
                                    WbCSharp.WbWsbjCallback(4,ty,strID,mephid,'',objdata2.id);
                            }else{
                                WbCSharp.WbWsbjCallback(4,ty,strID,mephid,'');
                            }
                        });
                    }else{
                        WbCSharp.WbWsbjCallback(4,ty07,strID,mephid,'');
                    }
                });
            }else{
                WbCSharp.WbWsbjCallback(4,ty08,strID,mephid,'');
            }
        });        
    },
    AneUploadData : function(urltype,strID,strdata,strdata2,mephid,strsbarCode){
        if(!strdata)return;
        var url='',jsonObj={};
        var httpbref=document.location.protocol+""//""+document.location.host;    
        var objdata=Ext.decode(strdata);
        var objdata2=strdata2?Ext.decode(strdata2):{};
        switch(urltype){
            case 1://成员判断是否重复 objdata={name,birthday,national,gender}
                url=httpbref+""/mchs/app/basepeople/query/duplicates/"";
                jsonObj={
                    ""name"":""""
                    ,""certType"":""""
                    ,""national"":""01""
                    ,""contactPhone"":""""
                    ,""gender"":""1""
                    ,""certNo"":""""
                    ,""degreeEducation"":""""
                    ,""birthday"":""""
                    ,""nationality"":""44""
                    ,""occupation"":""""
                    ,""hiddenregProvinceArchive"":""1""
                    ,""hiddenregCityArchive"":""""
                    ,""regDetail"":""""
                    ,""hiddenpersentProvinceArchive"":""1""
                    ,""hiddenpersentCityArchive"":""""
                    ,""persentDetail"":""""
                    ,""id"":""""
                    ,""operatorOrgId"":Config.loginUser.domainId
                    ,""operatorId"":Config.loginUser.id
                    ,""dateCreated"":""""
                    ,""createModule"":""1000""
                    ,""timeout"":""""
                    ,""barcode"":""""
                    ,""status"":""""};
                jsonObj=Ext.apply(jsonObj,objdata);
                //先查重
                WbCSharp.Anerequest(url,jsonObj,""POST"",1,function(ty,re){
                    if(ty==1){
                        url=httpbref+'/mchs/app/basepeople/save';
                        var strcreateModule='1000';
                        var strbarcode="""";
                        if(re){
                            jsonObj=Ext.apply(jsonObj,{
                                id:re.id,
                                createModule:re.createModule,
                                barcode:re.barcode,
                                dateCreated:re.dateCreated,
                                modifyReason:'更新信息',
                                status:'1'
                            });
                            strcreateModule=re.createModule;
                            strbarcode=re.barcode;
                        }
                        var isnewbasepeople=re?0:1;
                        WbCSharp.Anerequest(url,jsonObj,re?""PUT"":""POST"",0,function(ty2,re2){
                            if(ty2==1&&re2){//
                                strbarcode=re2.barcode;
                                if(strdata2){//薪建的建立档案     ,""id"":"""",""name"":"""",""genderText"":"""",""gender"":"""",""birthday"":"""",""regDate"":"""",""sectionAreaStatus"":""2""//1本段 2外段 ,""extraceArea"":""1""//外区,""otherCity"":""1"" // 外埠 
                                    //先检查档案是否存在
                                    url=httpbref+'/mchs/app/chagainischoolinfoes/query?start=0&limit=20';
                                    jsonObj= {""perNameQ"":objdata.name,""genderQ"":objdata.gender,""classId"":"""",""ext-comp-1053"":"""",""birthdayBegin"":objdata.birthday,""birthdayEnd"":objdata.birthday
                                        ,""dropoutTypeArray"":""99"",""statusQ"":""1"",""operatorOrgIdQ"":Config.loginUser.domainId,""orderSeq"":"""",""orderField"":""""}
                                    WbCSharp.Anerequest(url,jsonObj,""POST"",2,function(ty4,re4){
                                        if(ty4==1&&re4){//已存在
                                            var isexist=0;
                                            for(var ii=0;ii<re4.length;ii++){
                                                if($.trim(re4[ii].name)==objdata.name&&re4[ii].birthday1==objdata.birthday){
                                                    objdata2.id=re4[ii].childId;
                                                    isexist=1;
                                                    break;
                                                }
                                            }
                                            if(!isexist){//查不到 则为新建
                                                objdata2.id=null;
                                            }else{//存在入园档案号 检查儿童保健档案号 存在不一样的删除
                                                jsonObj= {""name"":objdata.name,""gender"":objdata.gender,""ext-comp-1028"":"""",""startbirthday"":objdata.birthday,""endbirthday"":objdata.birthday
                                                    ,""barcode"":"""",""highRiskStatus"":"""",""disabilityStatus"":"""",""operatorOrgId"":Config.loginUser.domainId,""orderSeq"":"""",""orderField"":""""};
                                                url=httpbref+'/mchs/app/chrecords/query?start=0&limit=20';
                                                WbCSharp.Anerequest(url,jsonObj,""POST"",2,function(ty5,re5){
                                                    if(ty5==1&&re5){//已存在
                                                        for(var ii=0;ii<re5.length;ii++){
                                                            if(re5[ii].id!=objdata2.id){//删除多余的
                                                                url=httpbref+'/mchs/app/chrecords/delete/'+re5[ii].id;
                                                                WbCSharp.Anerequest(url,null,""DELETE"",5,function(ty6,re6){                                                                
                                                                });
                                                            }
                                                        }
                                                    }
                                                });
                                            }
                                            WbCSharp.setDangan(strID,httpbref,objdata2,strcreateModule,re2);                                            
                                        }else{//不存在
                                            objdata2.id=null;
                                            WbCSharp.setDangan(strID,httpbref,objdata2,strcreateModule,re2);
                                        }
                                    });                                    
                                }else{//objdata2为假 不建立档案
                                    WbCSharp.WbCallback(ty2,strID,re2.barcode,re2.name,re2.gender,re2.birthday,re2.id);
                                }
                            }else
                                WbCSharp.WbCallback(ty2,strID);
                        });
                    }else{
                        WbCSharp.WbCallback(ty,strID);
                    }
                });
            break;
            case 2://体检 存在牙示时进行牙示存储 ，查询档案 得到建册日期，不存在则返回提示建立档案
                url=httpbref+'/mchs/app/chagainischoolinfoes/query?start=0&limit=20';
                jsonObj= {""perNameQ"":objdata2.name,""genderQ"":objdata2.gender,""classId"":"""",""ext-comp-1053"":"""",""birthdayBegin"":objdata2.birthday,""birthdayEnd"":objdata2.birthday
                    ,""dropoutTypeArray"":""99"",""statusQ"":""1"",""operatorOrgIdQ"":Config.loginUser.domainId,""orderSeq"":"""",""orderField"":""""}
                WbCSharp.Anerequest(url,jsonObj,""POST"",2,function(ty4,re4){
                    if(ty4==1&&re4){//已存在
                        var isexist=0;
                        for(var ii=0;ii<re4.length;ii++){
                            if($.trim(re4[ii].name)==objdata2.name&&re4[ii].birthday1==objdata2.birthday){
                     if((objdata2.gender&&objdata2.gender==re4[ii].gender)){
                                    objdata2.childId=re4[ii].childId;
                                    objdata2.chId=re4[ii].childId;
                                    objdata2.person=re4[ii].personId;
                                    objdata2.regDate=re4[ii].dateJoin1;
                                    isexist=1;
                                    break;
                                }else if(!objdata2.childId){//objdata2参数不存在档案号时
                                    objdata2.childId=re4[ii].childId;
                                    objdata2.chId=re4[ii].childId;
                                    objdata2.person=re4[ii].personId;
                                    objdata2.regDate=re4[ii].dateJoin1;
                                    isexist=1;
                                    break;
                                }
                            }
                        }
                        if(isexist){//得到体检的id 体检日期相同 同一个人 则编辑
                            WbCSharp.setTjjc(strID,httpbref,objdata,objdata2,mephid);  
                        }else{//不存在则返回提示建立档案
                            WbCSharp.WbWsbjCallback(1,ty4,strID,mephid);
                        }                                           
                    }else{//不存在
                        WbCSharp.WbWsbjCallback(1,ty4,strID,mephid);
                    }
                });                       
            break;
            case 3://体质测试
                url=httpbref+'/mchs/app/chagainischoolinfoes/query?start=0&limit=20';
                jsonObj= {""perNameQ"":objdata2.name,""genderQ"":objdata2.gender,""classId"":"""",""ext-comp-1053"":"""",""birthdayBegin"":objdata2.birthday,""birthdayEnd"":objdata2.birthday
                    ,""dropoutTypeArray"":""99"",""statusQ"":""1"",""operatorOrgIdQ"":Config.loginUser.domainId,""orderSeq"":"""",""orderField"":""""}
                WbCSharp.Anerequest(url,jsonObj,""POST"",2,function(ty4,re4){
                    if(ty4==1&&re4){//已存在
                        var isexist=0;
                        for(var ii=0;ii<re4.length;ii++){
                            if($.trim(re4[ii].name)==objdata2.name&&re4[ii].birthday1==objdata2.birthday){
                                    if((objdata2.gender&&objdata2.gender==re4[ii].gender)){
                                    objdata2.childId=re4[ii].childId;
                                    objdata2.chJoinId=re4[ii].id;
                                    isexist=1;
                                    break;
                                }else if(!objdata2.childId){//objdata2参数不存在档案号时
                                    objdata2.childId=re4[ii].childId;
                                    objdata2.chJoinId=re4[ii].id;
                                    isexist=1;
                                    break;
                                }
                            }
                        }
                        if(isexist){                     
                            WbCSharp.setTzjc(strID,httpbref,objdata,objdata2,mephid); 
                        }else{//不存在则返回提示建立档案
                            WbCSharp.WbWsbjCallback(1,ty4,strID,mephid);
                        }                                           
                    }else{//不存在
                        WbCSharp.WbWsbjCallback(1,ty4,strID,mephid);
                    }
                });       
            break;
        }
        
    },
    Anerequest : function(url,jsonObj,method,duplicates,callback){       
        Ext.Ajax.request({
	        url : url,	    
	        method : method,
	        headers : {
	            Accept:""application/json"",
	            Authorization:""""
	        },
	        jsonData : jsonObj,	    
	        success : function(response) {
	            if(!response.responseJSON){
	                callback(3);
	                return;
	            }
		        var resultArray = Ext.util.JSON.decode(response.responseText);
		        if(resultArray.success){
		            if(duplicates==1){//验重复
		                if(resultArray.data && resultArray.data!=''){
		                    callback(1,resultArray.data[0]?resultArray.data[0]:resultArray.data);		            
		                }else{
		                    callback(1);
		                }
		            }else if(duplicates==3){//建档案
	                    callback(1,resultArray.data);
	                }else{
		                callback(1,resultArray.data);
		            }
		        }else if(duplicates==2&&resultArray&&resultArray.root||resultArray.ROOT){
	                if(resultArray&&resultArray.totalCount>0&&resultArray.root||resultArray.ROOT){
	                    callback(1,resultArray.root||resultArray.ROOT);
	                }else{
	                    callback(1);
	                }
                }else if(duplicates==4&&resultArray&&(resultArray.root||resultArray.ROOT)){
	                if(resultArray&&resultArray.totalCount>0&&(resultArray.root||resultArray.ROOT)){
	                    callback(1,(resultArray.root||resultArray.ROOT));
	                }else{
	                    callback(1);
	                }
                }else{
		            callback(2);
		        }
	        },
	        failure : function(response) {
		        var timeout = response.isTimeout;
		        if (timeout) {
			        callback(3);
		        } else {
		            callback(4);
		        }		    
		        return;
	        }
        });
    }
};
";
                #endregion
            }
            #endregion
            // The host must parse what j2cAction sends by splitting once on $#$ to get the
            // command, then on @#@ for the arguments. For example, WbWsbjCallback(1,2,"s","m")
            // turns the missing fid and id into empty strings, so the host receives
            // "WbWsbjCallback$#$1@#@2@#@s@#@m@#@@#@", always with six arguments. The status
            // argument comes from Anerequest. It is 1 on success, with data or without it when a
            // query matches nothing. It is 2 when the reply is neither a success nor accepted as a
            // query list, and 3 for a reply with no JSON body or a timeout. Any other request
            // failure gives 4.
            return strjsContent;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ESObjects;
using EvviTix.ES.Managed;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        public void TM1SubsetEmpty(string dimName, string subsetName, bool isPrivate) { throw new NotSupportedException(); }
        public void TM1SubsetPatchByDefn(ESSubsetDefn defn) { throw new NotSupportedException(); }
        public void TM1SubsetCreateByDefn(ESSubsetDefn defn) { throw new NotSupportedException(); }
        public void TM1SubsetDelete(string dimName, string subsetName, bool isPrivate) { throw new NotSupportedException(); }
        public ESViewDefn GetViewDefn(string cubeName, string viewName, int largeSubsetThreshold, bool isPrivate) { throw new NotSupportedException(); }
        public ESView GetView(ESViewDefn viewDefn, Action<ESBase> onObjectCreated) { throw new NotSupportedException(); }
        public void CreateView(ESViewDefn viewDefn, bool isPrivate) { throw new NotSupportedException(); }
        public void DeleteView(string cubeName, string viewName) { throw new NotSupportedException(); }
        public void WriteView(ESView view, ESViewDefn viewDefn, int versionMajor, int versionMinor) { throw new NotSupportedException(); }
        public void TM1AttributeValueSet(string dimName, string elemName, string attrName, string value, int versionMajor, int versionMinor) { throw new NotSupportedException(); }
        public void TM1DimensionAttributeInsert(string dimName, string attrName, string type) { throw new NotSupportedException(); }
        public void TM1AttributeDelete(string dimName, string attrName) { throw new NotSupportedException(); }
        public void TM1DimensionCreate(string dimName, Hashtable memberLookup) { throw new NotSupportedException(); }
        public void TM1DimensionDelete(string dimName) { throw new NotSupportedException(); }
        public void TM1DimensionElementsInsert(string dimName, string hierarchyName, List<ESMember> members) { throw new NotSupportedException(); }
        public void TM1DimensionElementInsert(string dimName, string memberId, string parent, string memberType, int position, double weight) { throw new NotSupportedException(); }
        public void TM1CubeCreate(string cubeName, List<string> dimensions) { throw new NotSupportedException(); }
        public void TM1CubeDelete(string cubeName) { throw new NotSupportedException(); }
        public TM1CubeDefn TM1CubeDefnGet(string cubeName) { throw new NotSupportedException(); }
        public ESRuleDefn TM1RuleDefnGet(string cubeName) { throw new NotSupportedException(); }
        public void TM1CubeRuleCreate(string cubeName, string rule) { throw new NotSupportedException(); }
        public void TM1CubeRuleDelete(string cubeName) { throw new NotSupportedException(); }
        public ESProcessDefn TM1ProcessDefnGet(string processName) { throw new NotSupportedException(); }
        public void TM1ProcessCreateByDefn(ESProcessDefn processDefn) { throw new NotSupportedException(); }
        public void TM1ProcessDelete(string processName) { throw new NotSupportedException(); }
        public void TM1ExecuteProcessByName(string processName, List<ESProcessParameter> parameters) { throw new NotSupportedException(); }
        public ESChoreDefn TM1ChoreDefnGet(string choreName) { throw new NotSupportedException(); }
        public void TM1ChoreCreateByDefn(ESChoreDefn choreDefn) { throw new NotSupportedException(); }
        public void TM1ChoreActivate(string choreName) { throw new NotSupportedException(); }
        public void TM1ChoreDelete(string choreName) { throw new NotSupportedException(); }
        public ESApplicationDefn TM1ApplicationDefnGet(string name, string folderPath, bool includeContent) { throw new NotSupportedException(); }
        public void TM1AplicationCreate(ESApplicationDefn defn) { throw new NotSupportedException(); }
        public void TM1AplicationDelete(ESApplicationDefn defn) { throw new NotSupportedException(); }
        public void ESViewBySql(string sql, Stream outputStream, Func<string, ESPublishedView> getPublishedView, Func<ESPublishedView, List<ESDataColumnInfo>> getViewColumns, Func<ESPublishedView, ESRow, Hashtable> getMappedValues, Func<ESPublishedView, ESViewDefn> getViewDefn, RequestContextNet context) { throw new NotSupportedException(); }
    }
}

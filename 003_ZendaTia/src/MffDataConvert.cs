/*
 * Maps stored transfer records from one MFF line list (MffFileList) onto the screens and variable
 * definitions of another (MffProdList), rebuilding each value through the units of both sides, and
 * produces text reports of what was converted, what was left unused and what stayed unfilled.
 * Records are semicolon-separated strings whose four characters at offset 5 name their kind, so
 * PgnToList, ExtractField and the Find methods parse them on each lookup. GetConvertData must run
 * first: it stores both lists, clears four of the result lists and fills FileUnusedList,
 * FileConvertList and ProdFilledList, which GetUnusedList, GetConvertDisplayList and
 * GetMissingList then read. Numeric values travel as hex strings, decoded by RawToDisplayStr with
 * the source unit record and re-encoded by DisplayStrToRaw with the target one, so a value keeps
 * its displayed meaning when the two sides scale or size it differently.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ZendaTia
{
	public class MffDataConvert
	{
		/// <summary>
		/// Index 2 of a transfer record holds its comma-separated trace information, whose first
		/// entry is read as the trace number.
		/// </summary>
		private const int SCN_TRACE_INDEX = 2;
        /// <summary>
        /// Index 3 holds the variable list of a 0106 or 0128 screen record.
        /// </summary>
        private const int SCN_VAR_INDEX = 3;
        /// <summary>
        /// Index 1 of a transfer record is the variable ID whether or not its five-character prefix
        /// has been stripped, because field 0 is either the prefix plus code or the code alone.
        /// </summary>
        private const int XFER_VAR_INDEX = 1;
		/// <summary>
		/// Supplies ExpandAll, IsEnglish and isXferTrace; most variable lists pass through
		/// ExpandAll before being split on commas.
		/// </summary>
		private ProductForm ParentProduct;
		/// <summary>
		/// Both lists are set by GetConvertData and are null until then, so the report methods
		/// depend on that call having run.
		/// </summary>
		private List<string> MffProdList;
		private List<string> MffFileList;
		
		private List<string> ProdMissingList;
		/// <summary>
		/// Stripped transfer records whose conversion produced an empty string, each with "\n"
		/// appended.
		/// </summary>
		private List<string> FileUnusedList;
		/// <summary>
		/// Holds the stripped source records whose conversion produced data, not the rebuilt target
		/// records.
		/// </summary>
		private List<string> FileConvertList;
		/// <summary>
		/// Target variable IDs written by a conversion; GetMissingList reports the target screen
		/// variables absent from it.
		/// </summary>
		private List<string> ProdFilledList;
		/// <summary>
		/// Gathers each transfer variable ID read by ConvertXferData; GetConvertData does not clear
		/// it, so it grows across calls.
		/// </summary>
		private List<string> FileFoundList;
		
		/// <summary>
		/// Performs the hex-string-to-number and number-to-hex-string conversions for the unit
		/// math.
		/// </summary>
		private Variable ConvertVariable;

		public MffDataConvert(ProductForm MyParent)
		{
			ParentProduct = MyParent;
			ProdMissingList = new List<string>();
			FileUnusedList = new List<string>();
            FileConvertList = new List<string>();
            ProdFilledList = new List<string>();
            FileFoundList = new List<string>();
            ConvertVariable = new Variable();
		}
		/// <summary>
		/// Runs every 0203 transfer record through ConvertXferData, then every 0209 message record
		/// through ConvertNotesData, in list order. Every result is kept, including "", so the
		/// returned list has one entry per input record and callers cannot assume each entry is a
		/// usable record.
		/// </summary>
		public List<string> GetConvertData(List<string> MyProdList, List<string> MyFileList)
		{
			MffProdList = MyProdList;
			MffFileList = MyFileList;
			ProdMissingList.Clear();
			FileUnusedList.Clear();
			FileConvertList.Clear();
			ProdFilledList.Clear();
			
			List<string> ConvertedDataList = new List<string>();

			//----- Process eFlash Transfer Variables -----------------------------------
			List<string> EflashVarList = PgnToList(MffFileList, "0203");
			foreach (string XferVarPgn in EflashVarList)
			{
				string ConvertedData = ConvertXferData(XferVarPgn);
				ConvertedDataList.Add(ConvertedData);
			}
			
			//----- Messages -----
			EflashVarList.Clear();
			// Message records keep their five-character prefix here because ConvertNotesData
			// strips it itself.
			EflashVarList = PgnToList(MffFileList, "0209");
			foreach (string EflashString in EflashVarList)
			{
				string ConvertedString = ConvertNotesData(EflashString);
				ConvertedDataList.Add(ConvertedString);
			}
			return ConvertedDataList;
		}

		/// <summary>
		/// Reports each variable on a target set or table screen that no conversion filled, as
		/// "fulltab      name (id)\n". GetConvertData must have run first, since it sets
		/// MffProdList and fills ProdFilledList. A variable whose screen has no tab, or whose tab
		/// names cannot all be resolved, is left out, and because the lists are not deduplicated a
		/// variable shown on two screens is reported twice.
		/// </summary>
		public List<string> GetMissingList()
		{
			ProdMissingList.Clear();
			List<string> SetList = GetSetList(MffProdList);
			foreach(string Variable in SetList)
			{
				if(!ProdFilledList.Contains(Variable))
				{
					// Only the first screen listing the variable is used to name its tab.
					string ScnPgn = FindScnPgnByVar(MffProdList, Variable);
					string TabName = ExtractTabFromScreenPgn(ScnPgn);
					if(TabName.Length > 0)
					{
						string FullTab = FindFullTabName(MffProdList, TabName);
						// The trace argument is only consulted for "P" IDs.
						string VarName = FindVarName(MffProdList, Variable, "0");
						string FullVar = VarName + " (" + Variable + ")";
						if(FullTab.Length > 0 && FullVar.Length > 0)
						{
							ProdMissingList.Add(FullTab + "      " + FullVar + "\n");
						}
					}
				}
			}

			List<string> TableList = GetTableList(MffProdList);
			foreach(string Variable in TableList)
			{
				if(!ProdFilledList.Contains(Variable))
				{
					string ScnPgn = FindScnPgnByVar(MffProdList, Variable);
					string TabName = ExtractTabFromScreenPgn(ScnPgn);
					if(TabName.Length > 0)
					{
						string FullTab = FindFullTabName(MffProdList, TabName);
						string VarName = FindVarName(MffProdList, Variable, "0");
						string FullVar = VarName + " (" + Variable + ")";
						if(FullTab.Length > 0 && FullVar.Length > 0)
						{
							ProdMissingList.Add(FullTab + "      " + FullVar + "\n");
						}
					}
				}
			}
			// The returned list is the ProdMissingList field itself, so the next call clears what
			// the caller holds.
			return ProdMissingList;
		}
		
		/// <summary>
		/// Flattens the variable lists of set screens: field 3 of 0106 records and field 4 of 0127
		/// records, each expanded and split on commas with empty entries dropped. Example: an
		/// expanded list "S1,,S2" contributes S1 and S2.
		/// </summary>
		private List<string> GetSetList(List<string> MffList)
		{
			List<string> SingleVarList = new List<string>();
			List<string> SetList = PgnToList(MffList, "0106");
			foreach (string SetString in SetList)
			{
				string ButtonList = ExtractField(SetString, SCN_VAR_INDEX, ';');
				ButtonList = ParentProduct.ExpandAll(ButtonList);
				string[] SingleVarArray = ButtonList.Split(new char[] { ',' });
				foreach (string SingleVar in SingleVarArray)
				{
					if(SingleVar.Length > 0)
					{
						SingleVarList.Add(SingleVar);
					}
				}
			}
			
			SetList = PgnToList(MffList, "0127");
			foreach (string SetString in SetList)
			{
				// 0127 records carry one more leading field than 0106 records (their tab is at
				// field 2 rather than 1), so the list sits one index later.
				string ButtonList = ExtractField(SetString, 4, ';');
				ButtonList = ParentProduct.ExpandAll(ButtonList);
				string[] SingleVarArray = ButtonList.Split(new char[] { ',' });
				foreach (string SingleVar in SingleVarArray)
				{
					if(SingleVar.Length > 0)
					{
						SingleVarList.Add(SingleVar);
					}
				}
			}
			return SingleVarList;
		}
		
		/// <summary>
		/// Collects every variable on table screens, 0107 from field 2 and 0128 from field 3.
		/// </summary>
		private List<string> GetTableList(List<string> MffList)
		{
			List<string> SingleVarList = new List<string>();
			List<string> SetList = PgnToList(MffList, "0107");
			
			foreach (string SetString in SetList)
			{
				string ButtonList = ExtractField(SetString, 2, ';');
				ButtonList = ParentProduct.ExpandAll(ButtonList);
				string[] SingleVarArray = ButtonList.Split(new char[] { ',' });
				foreach (string SingleVar in SingleVarArray)
				{
					if(SingleVar.Length > 0)
					{
						SingleVarList.Add(SingleVar);
					}
				}
			}
			
			SetList = PgnToList(MffList, "0128");
			foreach (string SetString in SetList)
			{
				string ButtonList = ExtractField(SetString, SCN_VAR_INDEX, ';');
				ButtonList = ParentProduct.ExpandAll(ButtonList);
				string[] SingleVarArray = ButtonList.Split(new char[] { ',' });
				foreach (string SingleVar in SingleVarArray)
				{
					if(SingleVar.Length > 0)
					{
						SingleVarList.Add(SingleVar);
					}
				}
			}
			return SingleVarList;
		}

		/// <summary>
		/// Formats the unused transfer records as "fulltab      name (id)      value units\n",
		/// decoding each stored value through the unit named in field 3 of each matching source
		/// definition record. Records whose screen tab cannot be resolved in the source list are
		/// skipped, and a variable with several definition records yields one line per record.
		/// </summary>
		public List<string> GetUnusedList()
		{
			List<string> UnusedDisplayList = new List<string>();
			foreach (string UnusedString in FileUnusedList)
			{
				string FileVar = ExtractField(UnusedString, XFER_VAR_INDEX, ';');
				string FileVarinfo = ExtractField(UnusedString, SCN_TRACE_INDEX, ';');
				// The trace number is the first comma entry of field 2; FindVarName uses it to
				// pick the point name for plot IDs.
				string FileTraceinfo = ExtractField(FileVarinfo, 0, ',');
				// The name comes from the target list, while the screen, tab and units below come
				// from the source list.
				string FileVarname = FindVarName(MffProdList, FileVar, FileTraceinfo);
				string FileFullVar = FileVarname + " (" + FileVar + ")";
				if (FileFullVar.Length > 0)
				{
					string FileScnPgn = FindScnPgnByVar(MffFileList, FileVar);
					string FileTab = ExtractTabFromScreenPgn(FileScnPgn);
					string FileFullTab = FindFullTabName(MffFileList, FileTab);
					if (FileFullTab.Length > 0)
					{
						// Field 3 of the stripped record is the raw hex value.
						string FileValue = ExtractField(UnusedString, 3, ';');
						List<string> FileVarList = FindVarPgnByVar(MffFileList, FileVar);
						foreach (string VarString in FileVarList) {
							// Field 3 of the definition record is resolved as a unit ID, following
							// any "L" alias in FindUnitPgn.
							string FileUnitId = ExtractField(VarString, 3, ';');
							string FileUnitPgn = FindUnitPgn(MffFileList, FileUnitId);
							string DisplayStr = RawToDisplayStr(FileUnitPgn, FileValue, ParentProduct.IsEnglish());
							string DisplayUnits = FindDisplayUnits(FileUnitPgn, ParentProduct.IsEnglish());

							if (DisplayStr.Length > 0)
							{
								UnusedDisplayList.Add(FileFullTab + "      " 
								+ FileFullVar + "      " 
								+ DisplayStr + " "
								+ DisplayUnits + "\n");
							}
						}
					}
				}
			}
			return UnusedDisplayList;
		}

		/// <summary>
		/// Formats each converted source record as "fulltab      name (id)      value units\n",
		/// taking names and tabs from the source list. Only "S" values are decoded through their
		/// unit; for "A", "T" and "P" the whole stored record is shown as the value, with no units.
		/// Records whose name lookup is empty are skipped.
		/// </summary>
		public List<string> GetConvertDisplayList()
		{
			// Declared outside the loop because the "P" branch may overwrite it for the current
			// record; it is reassigned at the start of each record.
			string ConvertFullVar = "";
			List<string> ConvertDisplayList = new List<string>();
			foreach (string ConvertString in FileConvertList)
			{
				string ConvertVar = ExtractField(ConvertString, XFER_VAR_INDEX, ';');
				string ConvertVarInfo = ExtractField(ConvertString, SCN_TRACE_INDEX, ';');
				string ConvertTrace = ExtractField(ConvertVarInfo, 0, ',');
				string ConvertVarname = FindVarName(MffFileList, ConvertVar, ConvertTrace);
				ConvertFullVar = ConvertVarname + " (" + ConvertVar + ")";
				// Split up front so the "P" branch can choose one name by trace number.
				string[] ConvertVarnameArray = ConvertVarname.Split(new char[] { ',' });
				if (ConvertVarname.Length > 0)
				{
					string ConvertScnPgn = FindScnPgnByVar(MffFileList, ConvertVar);
					string ConvertTab = ExtractTabFromScreenPgn(ConvertScnPgn);
					string ConvertFullTab = FindFullTabName(MffFileList, ConvertTab);
					string ConvertValue = ExtractField(ConvertString, 3, ';');
					// Each source definition of the variable produces its own line.
					List<string> ConvertVarList = FindVarPgnByVar(MffFileList, ConvertVar);
					foreach (string VarString in ConvertVarList)
					{
						string DisplayStr = "";
						string DisplayUnits = "";
						// FindScnPgnByVar has no branch for "A" IDs, so parameters never get a
						// tab; this test lets them through with an empty tab.
						if ((ConvertFullTab.Length > 0) || (ConvertVar.StartsWith("A")))
						{
							if (ConvertVar.StartsWith("S"))
							{
								string ConvertUnitId = ExtractField(VarString, 3, ';');
								string ConvertUnitPgn = FindUnitPgn(MffFileList, ConvertUnitId);
								DisplayStr = RawToDisplayStr(ConvertUnitPgn, ConvertValue, ParentProduct.IsEnglish());
								DisplayUnits = FindDisplayUnits(ConvertUnitPgn, ParentProduct.IsEnglish());
							}
							if (ConvertVar.StartsWith("A"))
							{
								DisplayStr = ConvertString;
							}
							if (ConvertVar.StartsWith("T"))
							{
								DisplayStr = ConvertString;
							}
							// Trace numbers are 1-based positions in the comma-separated name; a
							// trace of 0, an unparsable one or one past the end keeps the full
							// name.
							if (ConvertVar.StartsWith("P"))
							{
								DisplayStr = ConvertString;
								int TraceIndex = 0;
								int.TryParse(ConvertTrace, out TraceIndex);
								if (TraceIndex > 0 && TraceIndex <= ConvertVarnameArray.Length)
								{
									ConvertFullVar = ConvertVarnameArray[TraceIndex - 1] + " (" + ConvertVar + ")";
								}
							}
							if (DisplayStr.Length > 0)
							{
								ConvertDisplayList.Add(ConvertFullTab + "      " + ConvertFullVar + "      " + DisplayStr + " " + DisplayUnits + "\n");
							}
						}
					}
				}
			}
			return ConvertDisplayList;
		}
		
		/// <summary>
		/// Strips the five-character prefix so field 0 becomes the record code (records of five
		/// characters or fewer stay whole), then dispatches on the first letter of the variable ID.
		/// An empty result files the record as unused, a non-empty one files the source record as
		/// converted. IDs with any other first letter keep SettingData equal to the stripped
		/// record, so they count as converted and pass through unchanged.
		/// </summary>
		private string ConvertXferData(string strFileDataPgn)
		{
			if (strFileDataPgn.Length > 5) {
				strFileDataPgn = strFileDataPgn.Substring(5);
			}
			
			string SettingData = strFileDataPgn;
			string VarId = ExtractField(strFileDataPgn, 1, ';');
			FileFoundList.Add(VarId);
			
			
			//----- Setting -----
			if (VarId.StartsWith("S"))
			{
				SettingData = ConvertSetData(strFileDataPgn);
			}
			
			//----- Parameters -----
			if (VarId.StartsWith("A"))
			{
				SettingData = ConvertAxisData(strFileDataPgn);
			}
			
			//----- Table -----
			if (VarId.StartsWith("T"))
			{
				SettingData = ConvertTableData(strFileDataPgn);
			}
			
			//----- Plots -----
			if (VarId.StartsWith("P"))
			{
				SettingData = ConvertPlotData(strFileDataPgn);
			}
			
			//----- Evaluate this transfer data -----
			if (SettingData.Length == 0) {
				FileUnusedList.Add(strFileDataPgn + "\n");
			}
			if ( (strFileDataPgn.Length > 0) && (SettingData.Length > 0) ) {
				FileConvertList.Add(strFileDataPgn);
			}
			else if (VarId == "S1") {
				SettingData = strFileDataPgn;
			}
			
			return SettingData;
		}

		/// <summary>
		/// Returns the tab path of a screen record: field 1 for the 0106/0107/0108/010C kinds,
		/// field 2 for the 0127/0128/0129/012A kinds, and "" for anything else, including the ""
		/// the finders return on no match. The path is a comma-separated list of 1-based button
		/// positions, as FindOneTabName reads it.
		/// </summary>
		private string ExtractTabFromScreenPgn(string strMff)
		{
			string strTab = "";
			int TargetFieldIndex = 0;
			if (strMff.Length > 9) {
				string strPgn = strMff.Substring(5, 4);
				if ((strPgn == "0106") ||
				    (strPgn == "0107") ||
				    (strPgn == "0108") ||
				    (strPgn == "010C")) {
					TargetFieldIndex = 1;
				}
				if ((strPgn == "0127") ||
				    (strPgn == "0128") ||
				    (strPgn == "0129") ||
				    (strPgn == "012A")) {
					TargetFieldIndex = 2;
				}
			}
			if (TargetFieldIndex > 0) {
				strTab = ExtractField(strMff, TargetFieldIndex, ';');
			}
			return strTab;
		}
		
		#region ConvertXferData Member Functions
		
		//----- .MFF Set ---------------------------
		private string ConvertSetData(string strFileDataPgn)
		{
			string VarId = ExtractField(strFileDataPgn, 1, ';');
			string FileSetScn = FindScnPgnByVar(MffFileList, VarId);
			string FileSetTab = ExtractTabFromScreenPgn(FileSetScn);
			
			//Search eflash.mff variable list for ID match
			List<string> EflashMatchVarList = FindVarPgnByVar(MffFileList, VarId);
			foreach (string EflashIconPgn in EflashMatchVarList) {
				// Field 4 of the source definition decides whether the value is rescaled; field 2
				// is the label to match.
				string EflashTrace = ExtractField(EflashIconPgn, 4, ';');
				string EflashTraceList = ExtractField(EflashIconPgn, 2, ';');
				
				//Look for the matching tab on the newer product's screens
				string RebuildSetScn = FindScnPgnByTab(MffProdList, FileSetTab);
				
				//Find Icons within tab that have the same label as the matching variable
				List<string> RebuildSetVarList = FindVarByName(MffProdList, RebuildSetScn, EflashTraceList);
				
				//Checking all icons of the same name label within the matching product's tab
				foreach (string RebuildSetVar in RebuildSetVarList) {
					List<string> RebuildMatchVarList = FindVarPgnByVar(MffProdList, RebuildSetVar);
					foreach (string RebuildIconPgn in RebuildMatchVarList) {
						string RebuildTraceList = ExtractField(RebuildIconPgn, 2, ';');
						// A candidate definition whose label differs, or an empty source label,
						// abandons the whole set conversion rather than trying the next candidate.
						if ( (EflashTraceList.Length == 0) || (EflashTraceList != RebuildTraceList) ) {
							return "";
						}
						
						string strFileData = ExtractField(strFileDataPgn, 3, ';');
						string RebuildData = strFileData;
						
						//Same variable, same label, same sensor, are these the same type of icon?
						if (EflashTrace == "N") {
							string EflashChoiceList = ExtractField(EflashIconPgn, 3, ';');
							string RebuildChoiceList = ExtractField(RebuildIconPgn, 3, ';');
							string EflashUnitPgn = FindUnitPgn(MffFileList, EflashChoiceList);
							string RebuildUnitPgn = FindUnitPgn(MffProdList, RebuildChoiceList);
							
							string DisplayStr = RawToDisplayStr(EflashUnitPgn, strFileData, ParentProduct.IsEnglish());
							RebuildData = DisplayStrToRaw(RebuildUnitPgn, DisplayStr, ParentProduct.IsEnglish());
						}
						
						//Write the data to the appropriate screen
						string ScreenDataPgn = "";
						// The split is of the stripped record, so index 2 is the trace field
						// carried over from the source.
						string[] PgnFields = strFileDataPgn.Split(new char[] { ';' });
						if (PgnFields.Length > 2) {
							ScreenDataPgn = "0203" + ";" 
								+ RebuildSetVar + ";"
								+ PgnFields[2] + ";"
								+ RebuildData + ";";
						}
						
						if (ScreenDataPgn.Length > 0) {
							// Recording the target ID, not the source one, is what lets
							// GetMissingList treat this variable as filled.
							ProdFilledList.Add(RebuildSetVar);
							return ScreenDataPgn;
						}
					}
				}
			}
			return "";
		}

		//----- .MFF Parameters ---------------------------
		private string ConvertAxisData(string strFileDataPgn)
		{
			
			string FileVarType = ExtractField(strFileDataPgn, 1, ';');
			if (strFileDataPgn.Length > 0) {
				ProdFilledList.Add(FileVarType);
			}
			
			return strFileDataPgn;
		}
		
		//----- .MFF Table -----
		private string ConvertTableData(string strFileDataPgn)
		{
			string FileVarType = ExtractField(strFileDataPgn, 1, ';');
			string FileVarScn = FindScnPgnByVar(MffFileList, FileVarType);
			
			// compare tab names on both sides
			string FileSetTab = ExtractTabFromScreenPgn(FileVarScn);
			// The target screen is looked up by the same ID, so tables only match under identical
			// IDs, unlike sets, which match by label.
			string InstallMatchInstallScn = FindScnPgnByVar(MffProdList, FileVarType);
			string InstallMatchTab = ExtractTabFromScreenPgn(InstallMatchInstallScn);
			if ( (FileSetTab.Length == 0) || (FileSetTab != InstallMatchTab) ) {
				return "";
			}
			
			List<string> EflashVarList = FindVarPgnByVar(MffFileList, FileVarType);
			foreach (string EflashString in EflashVarList) {
				string EflashVarInfo = ExtractField(EflashString, 2, ';');
				string EflashTableUnitId = ExtractField(EflashVarInfo, 6, ',');
				string EflashBytesPerTableElement = FindUnitPgn(MffFileList, EflashTableUnitId);
				List<string> RebuildVarList = FindVarPgnByVar(MffProdList, FileVarType);
				foreach (string RebuiltString in RebuildVarList) {
					string RebuildVarInfo = ExtractField(RebuiltString, 2, ';');
					string RebuildTableUnitId = ExtractField(RebuildVarInfo, 6, ',');
					string RebuildBytesPerTableElement = FindUnitPgn(MffProdList, RebuildTableUnitId);
					string FileDataStr = ExtractField(strFileDataPgn, 3, ';');
					int EflashStrIncrement = FindByteCnt(EflashBytesPerTableElement);
					string RebuildData = "";
					// The element width is the unit's first packing entry, used directly as a
					// count of hex characters, and is at least 2. Example: width 4 and data
					// "000A0014" give elements "000A" and "0014"; a trailing piece shorter than
					// the width is dropped.
					if (EflashStrIncrement < 2) {
						EflashStrIncrement = 2;
					}
					while (FileDataStr.Length >= EflashStrIncrement) {
						string EflashData = FileDataStr.Substring(0, EflashStrIncrement);
						FileDataStr = FileDataStr.Substring(EflashStrIncrement);
						string DisplayStr = RawToDisplayStr(EflashBytesPerTableElement, EflashData, ParentProduct.IsEnglish());
						RebuildData = RebuildData + DisplayStrToRaw(RebuildBytesPerTableElement, DisplayStr, ParentProduct.IsEnglish());
						
					}
					//Write the data to the screen
					string ScreenDataPgn = "";
					string[] PgnFields = strFileDataPgn.Split(new char[] { ';' });
					// With fewer than three fields there is no trace field to copy, so nothing is
					// written and the next target definition is tried.
					if (PgnFields.Length > 2) {
						ScreenDataPgn = "0203" + ";" 
							+ FileVarType + ";"
							+ PgnFields[2] + ";"
							+ RebuildData + ";";
					}
					
					if (ScreenDataPgn.Length > 0) {
						ProdFilledList.Add(FileVarType);
						return ScreenDataPgn;
					}
				}
			}
			return strFileDataPgn;
		}
		
		//----- .MFF Plots -----
		private string ConvertPlotData(string strFileDataPgn)
		{
			string FileVar = ExtractField(strFileDataPgn, XFER_VAR_INDEX, ';');
			string FileVarScn = FindScnPgnByVar(MffFileList, FileVar);
			
			// compare tab names on both sides
			string FileSetTab = ExtractTabFromScreenPgn(FileVarScn);
			string InstallMatchInstallScn = FindScnPgnByVar(MffProdList, FileVar);
			string InstallMatchTab = ExtractTabFromScreenPgn(InstallMatchInstallScn);
			if ( (FileSetTab.Length == 0) || (FileSetTab != InstallMatchTab) ) {
				return "";
			}
			// Compare the trace group of the plot. If there is a mismatch, bail.
			string PlotInfo = ExtractField(strFileDataPgn, SCN_TRACE_INDEX, ';');
			string EflashPlotTraces = ExtractField(PlotInfo, 0, ',');
			// A false answer here files the plot as unused.
			if(!ParentProduct.isXferTrace(FileVar, EflashPlotTraces))
			{
				return "";
			}
			
			// Now get the matching entry from eflash.mff so we grab the pointer to the two variables in the plot
			List<string> XferPointVarList = FindVarPgnByVar(MffFileList, FileVar);
			foreach (string XferPointVar in XferPointVarList)
			{
				string XferPointTraceVarIdPair = ExtractField(XferPointVar, 3, ';');
				string XferPointTraceVarIdPairY = ExtractField(XferPointTraceVarIdPair, 0, ',');
				string XferPointTraceVarIdPairX = ExtractField(XferPointTraceVarIdPair, 1, ',');
				
				string XferPointTablePointUnitYId = FindUnitPgn(MffFileList, XferPointTraceVarIdPairY);
				string XferPointTablePointUnitXId = FindUnitPgn(MffFileList, XferPointTraceVarIdPairX);
				
				List<string> RebuiltInstallVarList = FindVarPgnByVar(MffProdList, FileVar);
				foreach (string RebuiltInstallVar in RebuiltInstallVarList)
				{
					string RebuiltInstallVarTraceVarIdPair = ExtractField(RebuiltInstallVar, 3, ';');
					string RebuiltInstallVarTraceVarIdPairY = ExtractField(RebuiltInstallVarTraceVarIdPair, 0, ',');
					string RebuiltInstallVarTraceVarIdPairX = ExtractField(RebuiltInstallVarTraceVarIdPair, 1, ',');
					
					string InstallTablePointUnitYId = FindUnitPgn(MffProdList, RebuiltInstallVarTraceVarIdPairY);
					string InstallTablePointUnitXId = FindUnitPgn(MffProdList, RebuiltInstallVarTraceVarIdPairX);
					
					string XferPointDataStr = ExtractField(strFileDataPgn, 3, ';');
					int XferPointStrIncrementY = FindByteCnt(XferPointTablePointUnitYId);
					int XferPointStrIncrementX = FindByteCnt(XferPointTablePointUnitXId);
					
					string InstallPointData = "";
					// The loop stops once the data runs out or a point cannot be completed: a
					// coordinate with too few characters left stays empty, and the break discards
					// the partial point. Example: widths 4 and 4 with 18 characters give two
					// points and drop the last 2 characters.
					while (XferPointDataStr.Length > 0 && (XferPointStrIncrementY > 0 || XferPointStrIncrementX > 0))
					{
						string PointDataY = "";
						string PointDataX = "";
						if(XferPointDataStr.Length >= XferPointStrIncrementY)
						{
							string XferPointY = XferPointDataStr.Substring(0, XferPointStrIncrementY);
							XferPointDataStr = XferPointDataStr.Substring(XferPointStrIncrementY);
							string DisplayStr = RawToDisplayStr(XferPointTablePointUnitYId, XferPointY, ParentProduct.IsEnglish());
							PointDataY = DisplayStrToRaw(InstallTablePointUnitYId, DisplayStr, ParentProduct.IsEnglish());
						}
						if(XferPointDataStr.Length >= XferPointStrIncrementX)
						{
							string XferPointX = XferPointDataStr.Substring(0, XferPointStrIncrementX);
							XferPointDataStr = XferPointDataStr.Substring(XferPointStrIncrementX);
							string DisplayStr = RawToDisplayStr(XferPointTablePointUnitXId, XferPointX, ParentProduct.IsEnglish());
							PointDataX = DisplayStrToRaw(InstallTablePointUnitXId, DisplayStr, ParentProduct.IsEnglish());
						}
						if(PointDataY.Length == 0 || PointDataX.Length == 0)
						{
							break;
						}
						InstallPointData += PointDataY;
						InstallPointData += PointDataX;
					}
					string ScreenDataPgn = "";
					string[] PgnFields = strFileDataPgn.Split(new char[] { ';' });
					if (PgnFields.Length > 2) {
						ScreenDataPgn = "0203" + ";" 
							+ FileVar + ";"
							+ PgnFields[2] + ";"
							+ InstallPointData + ";";
					}
					if(ScreenDataPgn.Length > 0)
					{
						// As with tables, the source ID is also the target ID.
						ProdFilledList.Add(FileVar);
						return ScreenDataPgn;
					}
				}
			}
			return strFileDataPgn;
		}
		
		//----- Warning and Info Messages -----
		private string ConvertNotesData(string strFileDataPgn)
		{
			//Get Notes Variable ID, Find Screen PGN by Variable ID
			string NotesVar = ExtractField(strFileDataPgn, XFER_VAR_INDEX, ';');
			string FileVarScn = FindScnPgnByVar(MffFileList, NotesVar);
			
			// compare tab names on both sides
			string FileSetTab = ExtractTabFromScreenPgn(FileVarScn);
			string InstallMatchInstallScn = FindScnPgnByVar(MffProdList, NotesVar);
			string InstallMatchTab = ExtractTabFromScreenPgn(InstallMatchInstallScn);
			if ( (FileSetTab.Length == 0) || (FileSetTab != InstallMatchTab) ) {
				return "";
			}

			string ScreenDataPgn = "";
			// Messages arrive with their five-character prefix, which is removed here; a record of
			// five characters or fewer yields "".
			if (strFileDataPgn.Length > 5) {
				ScreenDataPgn = strFileDataPgn.Substring(5);
				if (ScreenDataPgn.Length > 0) {
					ProdFilledList.Add(NotesVar);
				}
			}
			return ScreenDataPgn;
		}
		
		#endregion

		/// <summary>
		/// Reads the width from the first comma entry of field 2 of a unit record; an empty or
		/// unparsable entry, including one from a "" unit record, gives 0.
		/// </summary>
		private int FindByteCnt(string strUnitPgn)
		{
			string Fields = ExtractField(strUnitPgn, 2, ';');
			string ByteCount = ExtractField(Fields, 0, ',');
			int cnt = 0;
			int.TryParse(ByteCount, out cnt);
			return cnt;
		}
		
		#region Find Functions
		
		/// <summary>
		/// Turns a tab path into "path &gt;name1&gt;name2", resolving one button name per level;
		/// for example path "2,3" gives "2,3 &gt;first&gt;second", where each name is the button at
		/// that 1-based position. Paths starting with "R" are returned as they are, an empty path
		/// gives "", and if any level cannot be resolved the whole result is "".
		/// </summary>
		private string FindFullTabName(List<string> MffList, string strFullTab)
		{
			string strFullDisplayTab = "";
			if (strFullTab.Length > 0) {
				if (strFullTab.StartsWith("R")) {
					return strFullTab;
				}
				strFullDisplayTab = strFullTab + " ";
				string[] FullTabArray = strFullTab.Split(new char[] { ',' });
				for (int i = 0; i < FullTabArray.Length; i++) {
					// Passes the whole path and the level; FindOneTabName splits the path again.
					string strTabName = FindOneTabName(MffList, strFullTab, i);
					if (strTabName.Length == 0) {
						return "";
					}
					else {
						strFullDisplayTab = strFullDisplayTab + ">" + strTabName;
					}
				}
			}
			return strFullDisplayTab;
		}
		
		/// <summary>
		/// Finds a 0105 record describing level RowIndex of the path and returns the button at that
		/// level's 1-based position in its expanded button list (field 2). Example: for path "2,3"
		/// at level 1, a 0105 record whose field 1 has two entries starting with "2" matches, and
		/// its third button is returned. A matching record whose list is too short is passed over,
		/// and "" comes back when nothing fits.
		/// </summary>
		private string FindOneTabName(List<string> MffList, string strFullTab, int RowIndex)
		{
			string strTabName = "";
			string[] FullTabArray = strFullTab.Split(new char[] { ',' });

			List<string> MatchingPgnList = PgnToList(MffList, "0105");
			foreach (string strPgn in MatchingPgnList) {
				string FullTabList = ExtractField(strPgn, 1, ';');
				string[] TabListArray = FullTabList.Split(new char[] { ',' });
				if (TabMatch(FullTabArray, TabListArray, RowIndex)) {
					string ButtonList = ExtractField(strPgn, 2, ';');
					string ExpandedList = ParentProduct.ExpandAll(ButtonList);
					string[] ButtonListArray = ExpandedList.Split(new char[] { ',' });
					if (RowIndex < FullTabArray.Length) {
						string strTabIndex = FullTabArray[RowIndex];
						int TabIndex = 0;
						// An unparsable position becomes 0 and then -1, which the range check
						// rejects.
						int.TryParse(strTabIndex, out TabIndex);
						TabIndex = TabIndex - 1;
						if (TabIndex >= 0 && TabIndex < ButtonListArray.Length) {
							string strButtonPgn = ButtonListArray[TabIndex];
							return strButtonPgn;
						}
					}
				}
			}
			return strTabName;
		}
		
		/// <summary>
		/// A 0105 record matches level RowIndex when its own path has exactly RowIndex+1 entries
		/// and its first RowIndex entries equal the target path's; its last entry is not compared,
		/// so at level 0 any single-entry record matches.
		/// </summary>
		private bool TabMatch(string[] strFullList, string[] strMatchList, int RowIndex)
		{
			if (strMatchList.Length != RowIndex + 1) {
				return false;
			}
			for (int i = 0; i < RowIndex; i++) {
				if (strMatchList[i] != strFullList[i]) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Returns a display name for a variable ID by prefix: for "S" the expanded field 2 of its
		/// first 0111 definition, for "A" and "T" the ID itself if it has a definition (0121, or
		/// 0112 then 0122), and for "P" the name of the given trace. Any other prefix, or no
		/// definition, gives "".
		/// </summary>
		private string FindVarName(List<string> MffList, string strMatchVar, string strMatchTrace)
		{
			List<string> AllScnlist = null;
			if (strMatchVar.StartsWith("S")) {
				AllScnlist = PgnToList(MffList, "0111");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 1, ';');
					string strBUttonVar = ParentProduct.ExpandAll(strIconList);
					string[] strVarArray = strBUttonVar.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							string strChoiceList = ExtractField(strScnPgn, 2, ';');
							string strExpanedList = ParentProduct.ExpandAll(strChoiceList);
							
							return strExpanedList;
						}
					}
				}
			}
			if (strMatchVar.StartsWith("A")) {
				AllScnlist = PgnToList(MffList, "0121");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 1, ';');
					string strParamVar = ParentProduct.ExpandAll(strIconList);
					string[] strVarArray = strParamVar.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							return strMatchVar;
						}
					}
				}
			}
			if (strMatchVar.StartsWith("T")) {
				AllScnlist = PgnToList(MffList, "0112");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 1, ';');
					string strTableVar = ParentProduct.ExpandAll(strIconList);
					string[] strVarArray = strTableVar.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							return strMatchVar;
						}
					}
				}
				AllScnlist = PgnToList(MffList, "0122");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 1, ';');
					string strTableVar = ParentProduct.ExpandAll(strIconList);
					string[] strVarArray = strTableVar.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							return strMatchVar;
						}
					}
				}
			}
			if (strMatchVar.StartsWith("P")) {
				AllScnlist = PgnToList(MffList, "0113");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 1, ';');
					string PlotVar = ExtractField(strIconList, 0, ',');
					string strTraceStart = ExtractField(strIconList, 1, ',');
					if (PlotVar == strMatchVar) {
						string PointList = ExtractField(strScnPgn, 2, ';');
						string strPlotVar = ParentProduct.ExpandAll(PointList);
						string[] PointUnits = strPlotVar.Split(new char[] { ',' });
						// Traces are numbered from the start value in field 1 of the 0113 record;
						// if it fails to parse, int.TryParse sets the counter to 0, not 1.
						// Example: start 3 with points "a,b,c" maps trace "4" to "b".
						int strIndex = 1;
						int.TryParse(strTraceStart, out strIndex);
						foreach (string PointUnit in PointUnits) {
							strTraceStart = strIndex.ToString();
							if (strTraceStart == strMatchTrace) {
								return PointUnit;
							}
							strIndex++;
						}
					}
				}
			}
			return "";
		}
		
		/// <summary>
		/// Returns the first screen record showing the variable, choosing screen kinds by ID
		/// prefix: "S" on 0106 then 0127, "T" on 0107 then 0128, "P" on 0108 then 0129, "N" on 010C
		/// then 012A. It returns "" otherwise, including for every "A" ID.
		/// </summary>
		private string FindScnPgnByVar(List<string> MffList, string strMatchVar)
		{
			List<string> AllScnlist = null;
			if (strMatchVar.StartsWith("S")) {
				AllScnlist = PgnToList(MffList, "0106");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 3, ';');

					string ExpandedList = ParentProduct.ExpandAll(strIconList);
					string[] strVarArray = ExpandedList.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							return strScnPgn;
						}
					}
				}
				AllScnlist = PgnToList(MffList, "0127");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 4, ';');
					string ExpandedList = ParentProduct.ExpandAll(strIconList);
					string[] strVarArray = ExpandedList.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							return strScnPgn;
						}
					}
				}
			}
			if (strMatchVar.StartsWith("T")) {
				AllScnlist = PgnToList(MffList, "0107");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 2, ';');
					// The field is compared whole rather than split, so a table screen matches
					// only when it names exactly this ID.
					if (strIconList == strMatchVar) {
						return strScnPgn;
					}
				}
				AllScnlist = PgnToList(MffList, "0128");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 3, ';');
					if (strIconList == strMatchVar) {
						return strScnPgn;
					}
				}
			}
			if (strMatchVar.StartsWith("P")) {
				AllScnlist = PgnToList(MffList, "0108");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 2, ';');
					// Plot lists are split on commas but not expanded.
					string[] strVarArray = strIconList.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							return strScnPgn;
						}
					}
				}
				AllScnlist = PgnToList(MffList, "0129");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 3, ';');
					string[] strVarArray = strIconList.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							return strScnPgn;
						}
					}
				}
			}
			if (strMatchVar.StartsWith("N")) {
				AllScnlist = PgnToList(MffList, "010C");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 2, ';');
					// Only the first comma entry of a message screen's field counts.
					string strTabulaVar = ExtractField(strIconList, 0, ',');
					if (strTabulaVar == strMatchVar) {
						return strScnPgn;
					}
				}
				AllScnlist = PgnToList(MffList, "012A");
				foreach (string strScnPgn in AllScnlist) {
					string strIconList = ExtractField(strScnPgn, 3, ';');
					string strTabulaVar = ExtractField(strIconList, 0, ',');
					if (strTabulaVar == strMatchVar) {
						return strScnPgn;
					}
				}
			}
			return "";
		}
		
		/// <summary>
		/// Returns the first screen record of any of the eight kinds whose tab path equals
		/// strMatchTab, searching the kinds in the fixed order written here, or "" when none does.
		/// An empty strMatchTab matches a screen whose tab field is empty.
		/// </summary>
		private string FindScnPgnByTab(List<string> MffList, string strMatchTab)
		{
			string Icons = FindScreenTab(MffList, strMatchTab, "0106");
			if (Icons.Length > 0) {
				return Icons;
			}
			Icons = FindScreenTab(MffList, strMatchTab, "0127");
			if (Icons.Length > 0) {
				return Icons;
			}
			Icons = FindScreenTab(MffList, strMatchTab, "0107");
			if (Icons.Length > 0) {
				return Icons;
			}
			Icons = FindScreenTab(MffList, strMatchTab, "0128");
			if (Icons.Length > 0) {
				return Icons;
			}
			Icons = FindScreenTab(MffList, strMatchTab, "0108");
			if (Icons.Length > 0) {
				return Icons;
			}
			Icons = FindScreenTab(MffList, strMatchTab, "0129");
			if (Icons.Length > 0) {
				return Icons;
			}
			Icons = FindScreenTab(MffList, strMatchTab, "010C");
			if (Icons.Length > 0) {
				return Icons;
			}
			Icons = FindScreenTab(MffList, strMatchTab, "012A");
			if (Icons.Length > 0) {
				return Icons;
			}
			return "";
		}
		
		private string FindScreenTab(List<string> MffList, string strMatchTab, string strPgn)
		{
			List<string> strPgnList = PgnToList(MffList, strPgn);
			foreach (string strScnPgn in strPgnList) {
				string strIconTab = ExtractTabFromScreenPgn(strScnPgn);
				if (strIconTab == strMatchTab) {
					return strScnPgn;
					
				}
			}
			return "";
		}
		
		/// <summary>
		/// Lists each variable on the given screen whose definition's field 2 equals strMatchName,
		/// reading the screen's variable list from the field that suits its kind. A variable with
		/// several matching definitions is listed once per definition, and a screen record of nine
		/// characters or fewer yields an empty list.
		/// </summary>
		private List<string> FindVarByName(List<string> MffList, string strScnPgn, string strMatchName)
		{
			List<string> FoundVarList = new List<string>();
			int TargetFieldIndex = 0;
			if (strScnPgn.Length > 9) {
				string strPgn = strScnPgn.Substring(5, 4);
				if (strPgn.Equals("0106")) {
					TargetFieldIndex = 3;
				}
				if (strPgn.Equals("0127")) {
					TargetFieldIndex = 4;
				}
				if (strPgn.Equals("0107")) {
					TargetFieldIndex = 2;
				}
				if (strPgn.Equals("0128")) {
					TargetFieldIndex = 3;
				}
				if (strPgn.Equals("0108")) {
					TargetFieldIndex = 2;
				}
				if (strPgn.Equals("0129")) {
					TargetFieldIndex = 3;
				}
				if (strPgn.Equals("010C")) {
					TargetFieldIndex = 2;
				}
				if (strPgn.Equals("012A")) {
					TargetFieldIndex = 3;
				}
				string strIconList = ExtractField(strScnPgn, TargetFieldIndex, ';');
				string strExpandedList = ParentProduct.ExpandAll(strIconList);
				string[] strVarArray = strExpandedList.Split(new char[] { ',' });
				foreach (string strVar in strVarArray) {
					List<string> strVarList = FindVarPgnByVar(MffList, strVar);
					foreach (string strVarPgn in strVarList) {
						string strVarName = ExtractField(strVarPgn, 2, ';');
						if (strMatchName == strVarName) {
							FoundVarList.Add(strVar);
						}
					}
				}
			}
			return FoundVarList;
		}
		
		/// <summary>
		/// Returns the variable at a 1-based position in field 3 of a screen record, without
		/// expanding the list; for example position 2 of "S4,S7,S9" is "S7", and zero, negative or
		/// past-the-end positions give "".
		/// </summary>
		private string FindVarByScnLine(string strScnPgn, int ScnMatchLine)
		{
			string strVarList = ExtractField(strScnPgn, 3, ';');
			string[] strVarArray = strVarList.Split(new char[] { ',' });
			int ExtractLine = 1;
			foreach (string strVar in strVarArray) {
				if (ExtractLine == ScnMatchLine) {
					return strVar;
				}
				ExtractLine++;
			}
			return "";
		}
		
		/// <summary>
		/// Unlike FindScnPgnByVar, collects every definition record naming the variable, not just
		/// the first: "S" in 0111, "A" in 0121, "T" in 0112 then 0122, "P" in 0113. Other prefixes
		/// give an empty list, never null.
		/// </summary>
		private List<string> FindVarPgnByVar(List<string> MffList, string strMatchVar)
		{
			List<string> AllScnlist = new List<string>();
			List<string> AllVarTypelist = null;
			if (strMatchVar.StartsWith("S")) {
				AllVarTypelist = PgnToList(MffList, "0111");
				foreach (string strScnPgn in AllVarTypelist) {
					string strVarList = ExtractField(strScnPgn, 1, ';');
					string strExpandedList = ParentProduct.ExpandAll(strVarList);
					string[] strVarArray = strExpandedList.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							AllScnlist.Add(strScnPgn);
						}
					}
				}
			}
			if (strMatchVar.StartsWith("A")) {
				AllVarTypelist = PgnToList(MffList, "0121");
				foreach (string strScnPgn in AllVarTypelist) {
					string strVarList = ExtractField(strScnPgn, 1, ';');
					string strExpandedList = ParentProduct.ExpandAll(strVarList);
					string[] strVarArray = strExpandedList.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							AllScnlist.Add(strScnPgn);
						}
					}
				}
			}
			if (strMatchVar.StartsWith("T")) {
				AllVarTypelist = PgnToList(MffList, "0112");
				foreach (string strScnPgn in AllVarTypelist) {
					string strVarList = ExtractField(strScnPgn, 1, ';');
					string strExpandedList = ParentProduct.ExpandAll(strVarList);
					string[] strVarArray = strExpandedList.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							AllScnlist.Add(strScnPgn);
						}
					}
				}
				AllVarTypelist = PgnToList(MffList, "0122");
				foreach (string strScnPgn in AllVarTypelist) {
					string strVarList = ExtractField(strScnPgn, 1, ';');
					string strExpandedList = ParentProduct.ExpandAll(strVarList);
					string[] strVarArray = strExpandedList.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							AllScnlist.Add(strScnPgn);
						}
					}
				}
			}
			if (strMatchVar.StartsWith("P")) {
				AllVarTypelist = PgnToList(MffList, "0113");
				foreach (string strScnPgn in AllVarTypelist) {
					string strVarList = ExtractField(strScnPgn, 1, ';');
					string strExpandedList = ParentProduct.ExpandAll(strVarList);
					string[] strVarArray = strExpandedList.Split(new char[] { ',' });
					foreach (string strVar in strVarArray) {
						if (strVar == strMatchVar) {
							AllScnlist.Add(strScnPgn);
						}
					}
				}
			}
			return AllScnlist;
		}
		
		/// <summary>
		/// Resolves a unit ID to the 0104 record whose field 1 equals it, or "" when none does. IDs
		/// starting with "L" are first replaced by field 2 of the first 0119 record whose field 1
		/// matches; an unmatched "L" ID is then looked up as it is.
		/// </summary>
		private string FindUnitPgn(List<string> MffList, string strMatchVar)
		{
			List<string> AllScnlist = null;
			if (strMatchVar.StartsWith("L")) {
				AllScnlist = PgnToList(MffList, "0119");
				foreach (string strScnPgn in AllScnlist) {
					string strVar = ExtractField(strScnPgn, 1, ';');
					if (strVar == strMatchVar) {
						// The alias is followed once; its target is looked up directly among the
						// 0104 records.
						strMatchVar = ExtractField(strScnPgn, 2, ';');
						break;
					}
				}
			}
			AllScnlist = PgnToList(MffList, "0104");
			foreach (string strScnPgn in AllScnlist) {
				string strVar = ExtractField(strScnPgn, 1, ';');
				if (strVar == strMatchVar) {
					return strScnPgn;
				}
			}
			
			return "";
		}
		
		#endregion
		
		#region Conversion Functions
		
		/// <summary>
		/// Returns the field at FieldIndex counting from 0, or "" when there are too few fields;
		/// for example field 2 of "a;b;c" is "c" and field 3 is "".
		/// </summary>
		private string ExtractField(string strPgn, int FieldIndex, char Delim)
		{
			string strField = "";
			string[] strFieldArray = strPgn.Split(new char[] { Delim });
			if (strFieldArray.Length > FieldIndex) {
				strField = strFieldArray[FieldIndex];
			}
			return strField;
		}
		
		/// <summary>
		/// Keeps, in order, the lines whose four characters at offset 5 equal MyPgn; lines of nine
		/// characters or fewer are skipped. The find methods call this for each lookup, so each
		/// call rescans the whole list.
		/// </summary>
		public List<string> PgnToList(List<string> MyList, string MyPgn)
		{
			List<string> PgnList = new List<string>();
			foreach (string MyString in MyList)
			{
				if ((MyString.Length > 9) && (MyString.Substring(5, 4) == MyPgn))
				{
					PgnList.Add(MyString);
				}
			}
			return PgnList;
		}
		
		/// <summary>
		/// Unit records keep metric math in field 3 and English math in field 4, each as
		/// "units,decimals,math"; this returns the units entry, falling back to metric when the
		/// English field is empty.
		/// </summary>
		private string FindDisplayUnits(string strUnitPgn, bool UseEnglish)
		{
			string strMetric = ExtractField(strUnitPgn, 3, ';');
			string strEnglish = ExtractField(strUnitPgn, 4, ';');
			if (strEnglish.Length == 0)
				strEnglish = strMetric;
			string strDisplayUnits = strMetric;
			if (UseEnglish)
				strDisplayUnits = strEnglish;
			string strUnits = ExtractField(strDisplayUnits, 0, ',');
			return strUnits;
		}

		
		/// <summary>
		/// Decodes a hex value through a unit record: field 2 gives "width,type", the chosen math
		/// string is applied by ForwardMath, and the result is formatted with the unit's decimal
		/// count. Example: math "*0.1 +5" with two decimals turns a decoded 100 into "15.00".
		/// </summary>
		private string RawToDisplayStr(string strUnitPgn, string strRawData, bool UseEnglish)
		{
			string strUnitPacking = ExtractField(strUnitPgn, 2, ';');
			string strByteCount = ExtractField(strUnitPacking, 0, ',');
			string strDataType = ExtractField(strUnitPacking, 1, ',');
			int ByteCount = 0;
			int.TryParse(strByteCount, out ByteCount);
			
			string strMetricMath = ExtractField(strUnitPgn, 3, ';');
			string strEnglishMath = ExtractField(strUnitPgn, 4, ';');
			if (strEnglishMath.Length == 0) {
				strEnglishMath = strMetricMath;
			}
			string strDisplayUnits = strMetricMath;
			if (UseEnglish) {
				strDisplayUnits = strEnglishMath;
			}
			string strDitigScale = ExtractField(strDisplayUnits, 1, ',');
			string strMath = ExtractField(strDisplayUnits, 2, ',');
			int DisplayDecimals = 0;
			int.TryParse(strDitigScale, out DisplayDecimals);
			
			// convert from hex string to binary
			string strHex = strRawData;
			// Longer input is cut to the width and shorter input is used as is; a width of 0, from
			// a missing or unparsable entry, cuts the input to "".
			if (strRawData.Length >= ByteCount) {
				strHex = strRawData.Substring(0, ByteCount);
			}
			double BinData = ConvertVariable.HexToBinary(strHex, strDataType);
			
			// apply the unit math to BinData to get the display data
			double DispData = ForwardMath(BinData, strMath);
			string DisplayStr = DispData.ToString(get_fmt_str(DisplayDecimals));

			return DisplayStr;
		}
		
		/// <summary>
		/// Inverts RawToDisplayStr with the same unit fields: the display text is parsed
		/// (unparsable text becomes 0), run through ReverseMath and written as a hex string of the
		/// unit width. Types starting with "F" are written from the double; others are first
		/// rounded by Convert.ToInt64, which rounds halves to even. If any step throws, such as
		/// Convert.ToInt64 on an out-of-range value, the display text itself is returned.
		/// </summary>
		private string DisplayStrToRaw(string strUnitPgn, string strDisplay, bool UseEnglish)
		{
			string rawData = "";
			
			string strUnitPacking = ExtractField(strUnitPgn, 2, ';');
			string strByteCount = ExtractField(strUnitPacking, 0, ',');
			string strDataType = ExtractField(strUnitPacking, 1, ',');
			int ByteCount = 0;
			int.TryParse(strByteCount, out ByteCount);
			
			string strMetricMath = ExtractField(strUnitPgn, 3, ';');
			string strEnglishMath = ExtractField(strUnitPgn, 4, ';');
			if (strEnglishMath.Length == 0)
				strEnglishMath = strMetricMath;
			string strDisplayUnits = strMetricMath;
			if (UseEnglish)
				strDisplayUnits = strEnglishMath;
			string strDitigScale = ExtractField(strDisplayUnits, 1, ',');
			string strMath = ExtractField(strDisplayUnits, 2, ',');
			int DisplayDecimals = 0;
			int.TryParse(strDitigScale, out DisplayDecimals);
			
			
			try
			{
				double DisplayData = 0;
				double.TryParse(strDisplay, out DisplayData);
				double BinData = ReverseMath(DisplayData, strMath);
				if(strDataType.StartsWith("F"))
				{
					rawData = ConvertVariable.get_hex_string(BinData, ByteCount);
				}
				else
				{
					Int64 val = Convert.ToInt64(BinData);
					rawData = ConvertVariable.get_hex_string(val, ByteCount);
				}
			}
			catch
			{
				rawData = strDisplay;
			}
			
			return rawData;
		}

		/// <summary>
		/// Applies space-separated steps left to right, each an operator (*, + or -) followed by a
		/// number; for example "*0.1 +5" maps 100 to 15. A step that is only an operator reuses the
		/// previous step's number, an unparsable number becomes 0, steps with other leading
		/// characters are ignored, and an empty string leaves the value unchanged.
		/// </summary>
		public double ForwardMath(double RawData, string strMath)
		{
			double MathNum = 0;
			string[] strMathArray = strMath.Split(' ');
			foreach (string strStep in strMathArray)
			{
				if(strStep.Length > 1)
				{
					double.TryParse(strStep.Substring(1), out MathNum);
				}
				if (strStep.StartsWith("*"))
				{
					RawData = RawData * MathNum;
				}
				if (strStep.StartsWith("+"))
				{
					RawData = RawData + MathNum;
				}
				if (strStep.StartsWith("-"))
				{
					RawData = RawData - MathNum;
				}
			}
			return RawData;
		}
		
		/// <summary>
		/// Undoes ForwardMath by walking the same steps right to left with inverse operators, so
		/// "*0.1 +5" maps 15 back to 100. A multiply by 0 is undone as a divide by 1, so no
		/// division by zero occurs.
		/// </summary>
		public double ReverseMath(double BinData, string strMath)
		{
			double MathNum = 0;
			string[] strMathArray = strMath.Split(' ');
			for (int i = strMathArray.Length; i > 0; i--) {
				string strStep = strMathArray[i - 1];
				if(strStep.Length > 1)
				{
					double.TryParse(strStep.Substring(1), out MathNum);
				}
				if (strStep.StartsWith("*"))
				{
					if(MathNum == 0)
					{
						MathNum = 1;
					}
					BinData = BinData / MathNum;
				}
				if (strStep.StartsWith("+"))
				{
					BinData = BinData - MathNum;
				}
				if (strStep.StartsWith("-"))
				{
					BinData = BinData + MathNum;
				}
			}
			return BinData;
		}

		/// <summary>
		/// Builds a .NET fixed-point format string, for example "F2" from 2, so values print with
		/// that many decimals.
		/// </summary>
		public string get_fmt_str(int decimal_points)
		{
			return "F" + decimal_points.ToString();
		}

		#endregion

	}
}

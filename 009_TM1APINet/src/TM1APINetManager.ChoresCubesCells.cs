using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using RenneNia;
using ESObjects;

namespace TM1APINet
{
    /// <summary>
    /// This class will act as a manager class 
    /// </summary>
    public partial class TM1APINetManager
    {
        /// <summary>
        /// The email subject and body templates on emailInfo are updated in place, with %Name%
        /// replaced by the chore name. A second call with the same EmailInfo would find no
        /// placeholder left to replace. Default subjects are used when none is set.
        /// </summary>
        private void ChoreExecute(string sChoreName, RenneNia.EmailInfo emailInfo)
        {
            IntPtr hPool = IntPtr.Zero;
            IntPtr hChore = IntPtr.Zero;
            IntPtr hChoreExecuteStatusPool = IntPtr.Zero;


            if (emailInfo != null)
            {
                if (emailInfo.NotifyOnSuccess)
                {
                    if (!string.IsNullOrEmpty(emailInfo.SuccessSubject))
                    {
                        emailInfo.SuccessSubject = emailInfo.SuccessSubject.Replace("%Name%", sChoreName);
                    }
                    else
                    {
                        emailInfo.SuccessSubject = "Chore [" + sChoreName + "] executed successfully.";
                    }

                    if (!string.IsNullOrEmpty(emailInfo.SuccessBody))
                    {
                        emailInfo.SuccessBody = emailInfo.SuccessBody.Replace("%Name%", sChoreName);
                    }
                }

                if (emailInfo.NotifyOnFailure)
                {
                    if (!string.IsNullOrEmpty(emailInfo.ErrorSubject))
                    {
                        emailInfo.ErrorSubject = emailInfo.ErrorSubject.Replace("%Name%", sChoreName);
                    }
                    else
                    {
                        emailInfo.ErrorSubject = "Error occured while executing chore [" + sChoreName + "]";
                    }

                    if (!string.IsNullOrEmpty(emailInfo.ErrorBody))
                    {
                        emailInfo.ErrorBody = emailInfo.ErrorBody.Replace("%Name%", sChoreName);
                    }
                }
            }

            try
            {
                if (_use_OData)
                {
                    _oDataNet.TM1ChoreExecute(sChoreName);
                    return;
                }
                hPool = TM1ValPoolCreate();
                hChore = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerChores(), sChoreName);

                if (hChore == IntPtr.Zero)
                {
                    throw new Exception("Chore [" + sChoreName + "] was not found or could not be accessed.");
                }

                if (TM1IsError(hChore))
                {
                    throw new Exception("Error occurred while accessing chore [" + sChoreName + "]. " + TM1ValErrorString(hChore));
                }

                // The chore runs in hPool, so the status handle is released together with the pool
                // in finally.
                hChoreExecuteStatusPool = _dllTM1ChoreExecute(hPool, hChore);

                // Only the failure email is ever sent here. The success subject and body are
                // prepared above but not sent in this method.
                if (TM1ValBoolGet(hChoreExecuteStatusPool) == false)
                {
                    if (emailInfo != null)
                    {
                        emailInfo.SendErrorEmail();
                    }
                }
            }
            finally
            {
                // The pool is destroyed even when the chore lookup throws, so every handle created
                // from it becomes invalid after this point.
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// This function returns a list of chores for a given process in a TM1 server
        /// </summary>
        /// <param name="processName">Name of the process</param>
        /// <param name="useLabels">Flag that controls if the friedly names need to be shown</param>
        /// <returns>List of chores</returns>
        protected ESList TM1ProcessChores(string processName, bool useLabels)
        {
            ESList ChoreProcessesList = new ESList();

            IntPtr hPool;
            IntPtr hServer = IntPtr.Zero;
            IntPtr hChore = IntPtr.Zero;
            string sMetaName = "";

            // variables for the interaction with the TM1 server
            int iCount;

            hPool = TM1ValPoolCreate();
            try
            {
            // The local hServer hides the field and holds the process handle. this.hServer is the
            // server handle.
            hServer = TM1ObjectListHandleByNameGet(hPool, this.hServer, TM1ServerProcesses(), processName);

            // make sure the process was found
            if (hServer == IntPtr.Zero || TM1IsError(hServer))
            {
                throw new Exception("Process [" + processName + "] was not found or could not be accessed.");
            }

            // get the list of all objects of the given type
            iCount = TM1ObjectListCountGet(hPool, hServer, TM1ServerChores());

            //iterate through the chores
            for (int iObj = 0; iObj < iCount; iObj++)
            {
                // Object list indexes in the API are 1-based, hence iObj + 1.
                hChore = TM1ObjectListHandleByIndexGet(hPool, hServer, TM1ServerChores(), iObj + 1);
                if (hChore == IntPtr.Zero || TM1IsError(hChore))
                {
                    // sMetaName still holds the previous chore's name here, or is empty on the
                    // first pass.
                    throw new Exception("Chore [" + sMetaName + "] for process [" + processName + "] was not found or could not be accessed.");
                }

                // get the object's metadata name
                sMetaName = TM1ObjectNameGet(hPool, hChore);

                // create the list item
                ESListItem newItem = new ESListItem();
                newItem.Name = sMetaName;

                ChoreProcessesList.Items.Add(newItem);
            }

            return ChoreProcessesList;
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }


        /// <summary>
        /// This function will return a list of chores on the server
        /// </summary>
        /// <param name="IncludeControlObjects">Flag that controls if the control objects need to be included</param>
        /// <returns>List of chores</returns>
        public ESList TM1ServerChores(bool IncludeControlObjects)
        {
            // With OData the pool is never created, so an IntPtr.Zero handle is passed through and
            // is not destroyed.
            IntPtr hPool = IntPtr.Zero;
            try
            {
                if (!_use_OData)
                {
                    hPool = TM1ValPoolCreate();
                }
                return TM1Chores(hPool, IncludeControlObjects);
            }
            finally
            {
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hPool);
                }
            }
        }

        /// <summary>
        /// This function will return a list of chores on the server
        /// </summary>
        /// <param name="hWorkPool">Work pool that will be used for all API communication for this function</param>
        /// <param name="IncludeControlObjects">Flag that controls if the control objects need to be included</param>
        /// <returns>List of chores</returns>

        protected ESList TM1Chores(IntPtr hWorkPool, bool IncludeControlObjects)
        {
            if (_use_OData)
            {
                return _oDataNet.TM1ServerChores(IncludeControlObjects);
            }

            ESList ChoreList = new ESList();
            ChoreList.Type = ESListType.Chore;
            ChoreList.Items = new List<ESListItem>();

            int iCount = TM1ObjectListCountGet(hWorkPool, hServer, TM1ServerChores());

            IntPtr hObject;

            for (int iObj = 0; iObj < iCount; iObj++)
            {
                hObject = TM1ObjectListHandleByIndexGet(hWorkPool, hServer, TM1ServerChores(), iObj + 1);

                // Chores that cannot be read are skipped rather than failing the whole list.
                if (hObject == IntPtr.Zero || TM1IsError(hObject))
                {
                    continue;
                }

                // get the object's metadata name
                string ObjName = TM1ObjectNameGet(hWorkPool, hObject);

                // Control objects are recognised by a leading "}" in the name.
                if (IncludeControlObjects || !ObjName.StartsWith("}"))
                {
                    ESListItem newChore = new ESListItem();
                    newChore.Name = ObjName;
                    newChore.ID = ObjName;
                    ChoreList.Items.Add(newChore);
                }
            }

            return ChoreList;
        }

        /// <summary>
        /// This function returns the chore definition for the given chore name
        /// </summary>
        /// <param name="ChoreName">Name of the chore</param>
        /// <returns>Definition of the chore</returns>
        public ESChoreDefn TM1ChoreDefnGet(string ChoreName)
        {
            IntPtr hPool = IntPtr.Zero;
            try
            {
                if (!_use_OData)
                {
                    hPool = TM1ValPoolCreate();
                }
                return TM1ChoreDefnGet(hPool, ChoreName);
            }
            finally
            {
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hPool);
                }
            }
        }
        /// <summary>
        /// This function returns the chore definition for the given chore name
        /// </summary>
        /// <param name="hWorkPool">Work pool that will be used for all API communication for this function</param>
        /// <param name="ChoreName">Name of the chore</param>
        /// <returns>Definition of the chore</returns>
        protected ESChoreDefn TM1ChoreDefnGet(IntPtr hWorkPool, string choreName)
        {
            if (_use_OData)
            {
                return _oDataNet.TM1ChoreDefnGet(choreName);
            }

            ESChoreDefn defn = null;
            IntPtr hChore = IntPtr.Zero;
            int Days = 0;
            int Hours = 0;
            int Minutes = 0;
            int Seconds = 0;

            bool Active = false;


            hChore = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerChores(), choreName);

            if (hChore != IntPtr.Zero && !TM1IsError(hChore))
            {
                defn = new ESChoreDefn();
                defn.Processes = new List<ESChoreProcess>();

                //Get start time, TM1 have different date time format then .NET
                //TM1 formats DateTime to 20130724135333
                //.NET formats DateTime to YYYY-MM-DDTHH:MM:SSZ
                IntPtr hStartTime = TM1ObjectPropertyGet(hWorkPool, hChore, TM1ChoreStartTime());
                string startTime = TM1ValStringGet(hStartTime);

                try
                {
                    //Convert TM1 time to .NET
                    startTime = startTime.Insert(4, "-");
                    startTime = startTime.Insert(7, "-");
                    startTime = startTime.Insert(10, "T");
                    startTime = startTime.Insert(13, ":");
                    startTime = startTime.Insert(16, ":");
                    startTime = startTime + "Z";
                    defn.StartTime = startTime;
                }
                catch
                {

                }

                //Get Frequency
                IntPtr hFreq = TM1ObjectPropertyGet(hWorkPool, hChore, TM1ChoreFrequency());
                string freq = TM1ValStringGet(hFreq);

                if (!string.IsNullOrEmpty(freq))
                {
                    try
                    {
                        // The frequency is laid out as DDDHHMMSS: three digits of days, then two
                        // digits each of hours, minutes and seconds. For example, 001023000 gives
                        // Days 1, Hours 2, Minutes 30, Seconds 0, and the string P1DT02H30M00S.
                        // Only one leading zero is dropped from the days, so "001" becomes "01"
                        // and is then reparsed to "1". A malformed value leaves Frequency unset,
                        // but the counts already parsed are kept.
                        string sDays = freq.Substring(0, 3);
                        if (sDays.StartsWith("0"))//we don't want to return numers with leading zero- this will cause issue in ISO 8601 duration
                        {
                            sDays = sDays.Remove(0, 1);
                        }

                        Days = Convert.ToInt16(sDays);
                        sDays = Days.ToString();
                        string sHours = freq.Substring(3, 2);
                        Hours = Convert.ToInt16(sHours);

                        string sMinutes = freq.Substring(5, 2);
                        Minutes = Convert.ToInt16(sMinutes);

                        string sSeconds = freq.Substring(7, 2);
                        Seconds = Convert.ToInt16(sSeconds);

                        defn.Frequency = string.Format("P{0}DT{1}H{2}M{3}S", sDays, sHours, sMinutes, sSeconds);
                    }
                    catch
                    {
                    }
                }

                //Get Active
                IntPtr hActive = TM1ObjectPropertyGet(hWorkPool, hChore, TM1ChoreActive());
                Active = TM1ValBoolGet(hActive);

                //Get processes
                IntPtr hProcessArray;
                IntPtr hProcessEntry;
                IntPtr hProcess;

                hProcessArray = TM1ObjectPropertyGet(hWorkPool, hChore, TM1ChoreSteps());
                // The outer array is 1-based. Each entry holds the process name at slot 2 and the
                // array of parameters at slot 3.
                int cProcesses = TM1ValArrayMaxSize(hProcessArray);
                for (int i = 0; i < cProcesses; i++)
                {
                    //get this process
                    hProcessEntry = TM1ValArrayGet(hProcessArray, i + 1);

                    ESChoreProcess process = new ESChoreProcess();

                    process.Parameters = new List<ESChoreProcessParam>();

                    process.Name = TM1ValStringGet(TM1ValArrayGet(hProcessEntry, 2));

                    defn.Processes.Add(process);


                    //get parameters in array form
                    hProcess = TM1ValArrayGet(hProcessEntry, 3);

                    for (int j = 0; j < TM1ValArrayMaxSize(hProcess); j++)
                    {
                        string parameterValue = "";
                        ChoreParamType parameterType;

                        IntPtr hProcessItem = TM1ValArrayGet(hProcess, j + 1);

                        // A real value becomes a numeric parameter, and every other value type is
                        // read as a string.
                        if (TM1ValType(hProcessItem) == TM1ValTypeReal())
                        {
                            parameterValue = TM1ValRealGet(hProcessItem).ToString();
                            parameterType = ChoreParamType.Numeric;
                        }
                        else
                        {
                            parameterValue = TM1ValStringGet(hProcessItem);
                            parameterType = ChoreParamType.String;
                        }

                        ESChoreProcessParam param = new ESChoreProcessParam();
                        param.Value = parameterValue;
                        // Order is 1-based and follows the array position.
                        param.Order = j + 1;
                        param.Type = parameterType;

                        process.Parameters.Add(param);
                    }
                }


                defn.Name = choreName;
                defn.Days = Days;
                defn.Hours = Hours;
                defn.Minutes = Minutes;
                defn.Seconds = Seconds;
                defn.Active = Active;

            }

            return defn;
        }

        /// <summary>
        /// This function will create a chore using the supplied chore definition
        /// </summary>
        /// <param name="choreName">Chore name</param>
        /// <param name="choreDefn">Chore definition</param>
        /// <param name="errorInfo">Error info</param>
        protected void TM1ChoreCreateByDefn(string choreName, ESChoreDefn choreDefn, ref Error errorInfo)
        {
            if(_use_OData)
            {
                // On the OData path, creation and activation are separate calls. The null check on
                // choreDefn below applies only to the native path.
                _oDataNet.TM1ChoreCreateByDefn(choreDefn);
                if (choreDefn.Active)
                {
                    _oDataNet.TM1ChoreActivate(choreName);
                }
                return;
            }
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hChore = IntPtr.Zero;
            IntPtr hProcessArray = IntPtr.Zero;

            //variable for holding the chore frequency
            int Days = 0;
            int Hours = 0;
            int Minutes = 0;
            int Seconds = 0;

            bool Active = false;
            try
            {



                //Check if choreDefn is null
                //if it is then thrown an error
                if (choreDefn == null)
                {

                    // errorInfo is replaced only when the caller passed an existing object. When
                    // it is null, failures are silently lost.
                    if (errorInfo != null)
                        errorInfo = new Error("E-ESAPI-CHOR-0001", "Chore definition cannot be blank.");

                    return;
                }

                hWorkPool = TM1ValPoolCreate();

               // First we create the chore
                hChore = TM1ChoreCreateEmpty(hWorkPool, choreName);

                //if its NULL or E then thrown error
                if (hChore == IntPtr.Zero || TM1IsError(hChore))
                {
                    if (errorInfo != null)
                        errorInfo = new Error("E-ESAPI-CHOR-0001", "Unable to create empty chore.");

                    return;
                }

                //Make sure there is no error
                if (TM1IsError(hChore))
                {
                    if (errorInfo != null)
                        errorInfo = new Error("E-ESAPI-CHOR-0001", "Error occured while trying to create chore [" + choreName + "]. Error received: " + TM1ValErrorString(hChore));

                    return;
                }

                // setup the chore start time based on the chore defn object

                string sStartTime;

                if (!string.IsNullOrEmpty(choreDefn.StartTime))
                {
                    sStartTime = choreDefn.StartTime;
                }
                else
                {
                    // The default start time uses the current time in the 14-digit server
                    // stamp format.
                    sStartTime = System.DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                }

                TM1ObjectPropertySet(hWorkPool, hChore, TM1ChoreStartTime(), TM1ValString(sStartTime));

                //Get the component of the frequency separatly and validate them. 
                //All is well but the frequency value is less than 0 then throw an error.

                Days = choreDefn.Days;
                Hours = choreDefn.Hours;
                Minutes = choreDefn.Minutes;
                Seconds = choreDefn.Seconds;


                //Make sure all the frequqnecy is not zero ->Thorws error
                if ((Days + Hours + Minutes + Seconds) <= 0)
                {
                    if (errorInfo != null)
                        errorInfo = new Error("E-ESAPI-CHOR-0001", "Error occured while trying to create chore [" + choreName + "]. Error received: chore frequency is invalid.");

                    return;
                }



                // construct the frequency string; and add it to the chore
                string freq = string.Format("{0:000}", Days) + string.Format("{0:00}", Hours) + string.Format("{0:00}", Minutes) + string.Format("{0:00}", Seconds);

                TM1ObjectPropertySet(hWorkPool, hChore, TM1ChoreFrequency(), TM1ValString(freq));
                //set the choreActive flag
                Active = choreDefn.Active;

                // A null Processes list throws here and is reported through the catch block as
                // E-ESAPI-CHOR-0002.
                if (choreDefn.Processes.Count == 0)
                {
                    if (errorInfo != null)
                        errorInfo = new Error("E-ESAPI-CHOR-0001", "Error occured while trying to create chore [" + choreName + "]. Error received: chore must contain at least 1 process.");

                    return;
                }

                //Create process array to set the processes on the chore
                IntPtr[] chreOuterProc = new IntPtr[choreDefn.Processes.Count];
                // iterate over the list of processes in our chore

                int procIterator = 0;
                foreach (ESChoreProcess process in choreDefn.Processes)
                {
                    string ProcessName = process.Name;

                    IntPtr hChoreProc = IntPtr.Zero;

                    // A process with an empty name leaves its slot in chreOuterProc at
                    // IntPtr.Zero, because the array is sized to the full count.
                    if (!string.IsNullOrEmpty(ProcessName))
                    {
                        //Build the following structure {<name>, {<params>}} where params is the array of all parameter that the process takes
                        //Below we are building the array of arrays
                        //{{{<name>}, {{values}}},{{<name>}, {{values}}}}
                        IntPtr hProcessIndex = TM1ValIndex(hWorkPool, 16);
                        IntPtr hProcessName = TM1ValString(ProcessName);

                        //Array of parameters for the process
                        IntPtr[] hParameters = new IntPtr[process.Parameters.Count];
                        int counter = 0;
                        foreach (ESChoreProcessParam processParam in process.Parameters)
                        {
                            string ParamValue = processParam.Value;
                            IntPtr hAddArg = IntPtr.Zero;

                            if (processParam.Type == ChoreParamType.Numeric)
                            {
                                hAddArg = TM1ValReal(hWorkPool, ParamValue);
                            }
                            else
                            {
                                hAddArg = TM1ValString(ParamValue);
                            }

                            hParameters[counter++] = hAddArg;
                        }

                        // Create chore item                                                       
                        // process name consists of three values:  index, name, array of parameters
                        IntPtr[] pcChoreElements = new IntPtr[3];
                        pcChoreElements[0] = hProcessIndex;
                        pcChoreElements[1] = hProcessName;

                        // add parameters array to process name
                        pcChoreElements[2] = TM1ValArray(hWorkPool, hParameters);

                        // insert this process item into chore process array
                        hChoreProc = TM1ValArray(hWorkPool, pcChoreElements);
                            //Add to the Chore process list
                        chreOuterProc[procIterator++] = hChoreProc;
                    }
                }


                // setup the processes property; this must be an array of processes
                hProcessArray = TM1ValArray(hWorkPool, chreOuterProc);

                TM1ObjectPropertySet(hWorkPool, hChore, TM1ChoreSteps(), hProcessArray);
                //now register the object into the TM1 server
                TM1ObjectRegister(hWorkPool, hServer, hChore, choreName);
                //If activeFlag is true then we need to activate the chore
                if (Active)
                {
                    // Activation is set on the handle re-fetched from the server's list after
                    // registration, not on the unregistered handle.
                    hChore = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerChores(), choreName);
                    TM1ObjectPropertySet(hWorkPool, hChore, TM1ChoreActive(), TM1ValBool(hWorkPool, Active));
                }
               
            }
            catch (Exception ex)
            {
                if (errorInfo != null)
                    errorInfo = new Error("E-ESAPI-CHOR-0002", ex.Message, ex);
                else
                    throw;
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }


        /// <summary>
        /// This function will delete the specified chore
        /// </summary>
        /// <param name="choreName">name of the chore to be deleted</param>
        protected void TM1ChoreDelete(string choreName)
        {
            Error error = null;
            TM1ChoreDelete(choreName, ref error);
        }


        /// <summary>
        /// This function will delete the specified chore
        /// </summary>
        /// <param name="choreName">name of the chore to be deleted</param>
        /// <param name="errorInfo">error info object</param>
        protected void TM1ChoreDelete(string choreName, ref Error errorInfo)
        {
            IntPtr hPool = IntPtr.Zero;
            if (_use_OData)
            {
                _oDataNet.TM1ChoreDelete(choreName);
                return;
            }
            try
            {
                hPool = TM1ValPoolCreate();
                //get a handle to the chore that needs to be deleted
                IntPtr hChore = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerChores(), choreName);
                // delete the chore if its found
                if (hChore != IntPtr.Zero)
                    TM1ObjectDelete(hPool, hChore);
            }
            catch (Exception ex)
            {
                if (errorInfo != null)
                    errorInfo = new Error("", ex.Message, ex);
                else
                    throw;
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        private IntPtr TM1CubeCellValueGet(IntPtr hPool, IntPtr hCube, IntPtr[] aryElems)
        {
            IntPtr hReturn = IntPtr.Zero;

            try
            {
                IntPtr hElemArray = TM1ValArray(hPool, aryElems, ((ulong)(aryElems.Length)));
                hReturn = _dllTM1CubeCellValueGet(hPool, hCube, hElemArray);
            }
            catch (Exception ex)
            {
                // Only the inner exception of the failure is kept, and the message says "write"
                // even though this is a read.
                throw new Exception("Unable to write data to a cube.    [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;
        }


        /// <summary>
        /// This function sets a cell value based on input
        /// </summary>
        /// <param name="hPool">Handle to the pool</param>
        /// <param name="hCube">Cube handle</param>
        /// <param name="aryElems">Array of elements</param>
        /// <param name="hValue">Value that needs to be written to the cell</param>
        /// <returns>Write back value</returns>
        private IntPtr TM1CubeCellValueSet(IntPtr hPool, IntPtr hCube, IntPtr[] aryElems, IntPtr hValue)
        {
            IntPtr hReturn = IntPtr.Zero;

            try
            {
                IntPtr hElemArray = TM1ValArray(hPool, aryElems, ((ulong)(aryElems.Length)));
                hReturn = _dllTM1CubeCellValueSet(hPool, hCube, hElemArray, hValue);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to write data to a cube.    [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;
        }

        /// <summary>
        /// This function will update multiple cells with the specified value
        /// </summary>
        /// <param name="hPool">handle to the pool</param>
        /// <param name="hCube">handle to the cube</param>
        /// <param name="aryCells">list of cell references in 2-nesting array</param>
        /// <param name="aryValues">list of values associated with the cell that need to be updated</param>
        /// <returns>null if everything works fine, otherwise error message</returns>
        private IntPtr TM1CubeCellsValueSet(IntPtr hPool, IntPtr hCube, IntPtr[] aryCells, IntPtr[] aryValues)
        {
            IntPtr hReturn = IntPtr.Zero;

            try
            {
                IntPtr hCellArray = TM1ValArray(hPool, aryCells, ((ulong)(aryCells.Length)));
                IntPtr hValueArray = TM1ValArray(hPool, aryValues, ((ulong)(aryValues.Length)));
                hReturn = _dllTM1CubeCellsValueSet(hPool, hCube, hCellArray, hValueArray);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to write data to a cube.    [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;
        }

        /// <summary>
        /// This function will spread the data into a cube
        /// </summary>
        /// <param name="hPool">Handle to the pool</param>
        /// <param name="arySpread">Array to be spread</param>
        /// <param name="hCellRef">Cell reference</param>
        /// <param name="sSpreadData">Data that needs to be spread</param>
        private IntPtr TM1CubeCellSpread(IntPtr hPool, IntPtr[] arySpread, IntPtr hCellRef, string sSpreadData)
        {
            IntPtr hReturn = IntPtr.Zero;

            try
            {
                IntPtr hArray = TM1ValArray(hPool, arySpread, ((ulong)(arySpread.Length)));
                IntPtr hSpredData = TM1ValString(sSpreadData);
                hReturn = _dllTM1CubeCellSpread(hPool, hServer, hArray, hCellRef, hSpredData);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to spread data to the cube.    [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;
        }

        private IntPtr TM1CubeCreate(IntPtr hPool, IntPtr hServer, IntPtr[] aryDims)
        {
            IntPtr hReturn = IntPtr.Zero;

            try
            {
                IntPtr hArray = TM1ValArray(hPool, aryDims, ((ulong)(aryDims.Length)));
                hReturn = _dllTM1CubeCreate(hPool, hServer, hArray);

                // An error returned by the API is turned into an exception, so callers receive
                // only valid cube handles.
                if (TM1IsError(hReturn))
                {
                    throw new Exception(TM1ValErrorString(hReturn));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a cube.    [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;
        }

        /// <summary>
        /// This function gets a TM1 cube metadata
        /// </summary>
        /// <param name="cubeName">Cube name</param>
        /// <returns>TM1 Cube defn object</returns>
        public TM1CubeDefn TM1CubeMetadataGet(string cubeName)
        {
            if (_use_OData)
            {
                return _oDataNet.TM1CubeDefnGet(cubeName);
            }

            // Without OData no metadata is fetched, and the method always returns null.
            return null;
        }

        /// <summary>
        /// This function will return all the manageable cubes on the server
        /// </summary>
        /// <param name="IncludeControlObjects">Flag that controls if the control objects need to be included</param>
        /// <returns>List of cubes</returns>
        public ESList TM1ServerCubes(bool IncludeControlObjects)
        {
            return TM1ServerCubes(IncludeControlObjects, false, null);
        }

        /// <summary>
        /// This function will return all the manageable cubes on the server
        /// </summary>
        /// <param name="IncludeControlObjects">Flag that controls if the control objects need to be included</param>
        /// <returns>List of cubes</returns>
        public ESList TM1ServerCubes(bool IncludeControlObjects, bool DisplayPublishedOnly, List<ESViewDefn> PublishedViews)
        {
            IntPtr hPool = IntPtr.Zero;
            try
            {
                if (!_use_OData)
                {
                    hPool = TM1ValPoolCreate();
                }
                return TM1Cubes(hPool, IncludeControlObjects, DisplayPublishedOnly, PublishedViews);
            }
            finally
            {
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hPool);
                }
            }
        }


        /// <summary>
        /// This function will return all the manageable cubes on the server
        /// </summary>
        /// <param name="IncludeControlObjects">Flag that controls if the control objects need to be included</param>
        /// <returns>List of cubes</returns>
        protected ESList TM1Cubes(IntPtr hWorkPool, bool IncludeControlObjects, bool DisplayPublishedOnly, List<ESViewDefn> PublishedViews)
        {
            ESList CubeList = new ESList();
            CubeList.Items = new List<ESListItem>();
            CubeList.Type = ESListType.Cube;

            if (_use_OData)
            {
                CubeList = _oDataNet.TM1ServerCubes(IncludeControlObjects);
                // The list is walked backwards so that removing items does not shift the indexes
                // still to be visited.
                for (int i = CubeList.Items.Count - 1; i >= 0; i--)
                {
                    var item = CubeList.Items[i];
                    // With DisplayPublishedOnly set, a null PublishedViews throws here. The native
                    // path below treats null as "nothing published".
                    if (DisplayPublishedOnly &&
                        !PublishedViews.Exists(x => !string.IsNullOrEmpty(x.CubeName) &&
                            x.CubeName.ToLower() == item.Name.ToLower() && x.IsPublished))
                    {
                        CubeList.Items.Remove(item);
                        continue;
                    }
                    // Cube names are compared without regard to case. A view whose CubeName is
                    // null throws here and at 869.
                    if (PublishedViews != null && PublishedViews.Exists(x => x.CubeName.ToLower() == item.ID.ToLower()))
                    {
                        item.HasChildren = true;
                    }
                }
            }
            else
            {
                int iCount = TM1ObjectListCountGet(hWorkPool, hServer, TM1ServerCubes());

                for (int iObj = 0; iObj < iCount; iObj++)
                {
                    IntPtr hObject = TM1ObjectListHandleByIndexGet(hWorkPool, hServer, TM1ServerCubes(), iObj + 1);

                    if (TM1IsError(hObject))
                    {
                        continue;
                    }
                    if (!TM1ValObjectCanRead(hObject))
                    {
                        continue;
                    }

                    string cubeName = TM1ObjectNameGet(hWorkPool, hObject);

                    // The native path drops any name that contains "}", while the chore listing
                    // only checks for a leading one.
                    if (IncludeControlObjects || !cubeName.Contains("}"))
                    {

                        if (DisplayPublishedOnly && (PublishedViews == null ||
                            !PublishedViews.Exists(x => !string.IsNullOrEmpty(x.CubeName) &&
                                x.CubeName.ToLower() == cubeName.ToLower() && x.IsPublished)))
                        {
                            continue;
                        }


                        bool HasView = false;

                        // Having any view listed avoids the two server count calls. Otherwise
                        // public views are counted first, then private ones.
                        if (PublishedViews != null && (PublishedViews.Exists(x => x.CubeName.ToLower() == cubeName.ToLower())))
                        {
                            HasView = true;
                        }

                        if (!HasView)
                        {
                            HasView = TM1ObjectListCountGet(hWorkPool, hObject, TM1CubeViews()) > 0;

                            if (!HasView)
                            {
                                HasView = TM1ObjectPrivateListCountGet(hWorkPool, hObject, TM1CubeViews()) > 0;

                            }
                        }

                        ESListItem listItem = new ESListItem();
                        listItem.ID = cubeName;
                        listItem.Name = cubeName;
                        listItem.HasChildren = HasView;

                        CubeList.Items.Add(listItem);
                    }

                }
            }

            return CubeList;
        }

        #region Write Back Value Get

        /// <summary>
        /// Gets Valid Writeback value from grid
        /// </summary>
        /// <param name="hWorkPool">Work Pool Handle</param>
        /// <param name="esColumn">Column, containing the input value</param>
        /// <param name="clearValue">'True' if the value needs to be cleared</param>
        /// <param name="hValue">Handle to value</param>
        private string WritebackValueGet(IntPtr hWorkPool, ESColumn esColumn, bool clearValue, out IntPtr hValue)
        {
            hValue = IntPtr.Zero;
            string sValue = "";
            double fltVal = (double)0;
            ESDataType sSourceDataType = esColumn.SourceDataType;

            // The raw Value takes priority. FormattedValue is used only when Value is null.
            object value = esColumn.Value == null ? esColumn.FormattedValue : esColumn.Value;

            // An Undefined type is inferred from the runtime value. A string that parses as a date
            // becomes DateTime with its OLE Automation date in fltVal; any other string is treated
            // as String. A numeric CLR type becomes Numeric. A null value stays Undefined and goes
            // down the numeric path.
            if (sSourceDataType == ESDataType.Undefined)
            {
                if (value != null)
                {
                    if (value.GetType() == typeof(string))
                    {
                        sSourceDataType = ESDataType.String;
                        DateTime dt;
                        if (FormatUtils.ConvertToDateTimeValue(value.ToString(), out dt))
                        {
                            // Only the date part is kept, so the time of day is dropped. For
                            // example, 2.5 days after the OLE epoch (noon) is stored as 2.0.
                            fltVal = dt.Date.ToOADate();
                            sSourceDataType = ESDataType.DateTime;
                        }
                    }
                    else if (FormatUtils.IsNumericType(value))
                    {
                        sSourceDataType = ESDataType.Numeric;
                    }
                }
            }

            if (sSourceDataType == ESDataType.String)
            {
                // esColumn has already been dereferenced above, so this null check is never
                // reached with a null column.
                if (esColumn == null)
                {
                    hValue = TM1ValString(hWorkPool, "");
                }
                else if (clearValue)
                {
                    hValue = TM1ValString(hWorkPool, "");
                }
                else
                {
                    sValue = Convert.ToString(value);

                    // The value is cut to 255 characters only when both the minor version is below
                    // 4 and the major version is below 10.
                    if (_API_Minor_Version < 4 && _API_Major_Version < 10 && sValue.Length > 255)
                    {
                        sValue = sValue.Substring(0, 255);
                    }

                    hValue = TM1ValString(hWorkPool, sValue);
                }
            }
            else // for number, currency and time
            {
                sValue = "0";
                // For DateTime, fltVal was already set during inference. The value written is the
                // OADate, and the returned string is that OADate in round-trip form.
                if (sSourceDataType != ESDataType.DateTime)
                {
                    if (Convert.ToString(value) != string.Empty)
                    {
                        sValue = value.ToString();
                        DateTime dt;
                        // A numeric-typed value is tried as a date first, so a string that parses
                        // as a date is written as its OADate.
                        if (FormatUtils.ConvertToDateTimeValue(sValue, out dt))
                        {
                            fltVal = dt.Date.ToOADate();
                        }
                        else
                        {
                            double DVal = 0;
                            try
                            {
                                DVal = Convert.ToDouble(value);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Unable to convert value [" + value + "] to numeric type.", ex);
                            }
                            // The "R" format round-trips the double, so the string that is
                            // returned and spread parses back to the same number.
                            sValue = DVal.ToString("R");

                            if (!FormatUtils.ConvertToTM1Value(sValue, out fltVal))
                            {
                                // When ConvertToTM1Value fails, the method returns with hValue
                                // still zero, which tells CubeWrite to skip the write.
                                return sValue;
                            }
                        }
                    }
                    else
                    {
                        if (!FormatUtils.ConvertToTM1Value(sValue, out fltVal))
                        {
                            return sValue;
                        }
                    }
                }
                else
                {
                    sValue = fltVal.ToString("R");
                }

                // These checks run after sValue has been set on every path above, so they only
                // catch a value that was reset to null or empty.
                if (sValue == null)
                {
                    sValue = "0";
                }
                if (sValue == "")
                {
                    sValue = "0";
                }

                // Clearing always writes numeric 0, whatever the input was.
                if (clearValue)
                {
                    sValue = "0";
                    fltVal = 0.0;
                }

                hValue = TM1ValReal(hWorkPool, fltVal);
            }

            return sValue;
        }

        #endregion Write Back Value Get

        /// <summary>
        /// Validate tuple
        /// </summary>
        /// <param name="hWorkPool">Workpool handle</param>
        /// <param name="aTuple">Tuple</param>
        private void ValidateTupleOrThrow(IntPtr hWorkPool, IntPtr[] aTuple, int rowNumber)
        {
            // IntPtr.Zero marks a dimension whose element was not resolved.
            if (aTuple.Contains(IntPtr.Zero))
            {
                string message = "Unable to perform writeback on row " + rowNumber + ". Not all dimension elements are specified to create a valid tuple. Specified elements: ";

                foreach (IntPtr ixDim in aTuple)
                {
                    if (ixDim != IntPtr.Zero)
                    {
                        message += TM1ObjectNameGet(hWorkPool, ixDim) + ", ";
                    }
                }

                // Trims the trailing ", " from the list of found elements.
                message = message.Trim().Trim(',');

                throw new Exception(message);
            }
        }
        #region Cube write

        /// <summary>
        /// Performs cube write.
        /// </summary>
        /// <param name="hWorkPool">Handle to olap work pool.</param>
        /// <param name="hWriteStatusPool">Handle to write status pool.</param>
        /// <param name="hCube">Handle to cube.</param>
        /// <param name="aTuple">Passed in tuple for write back.</param>
        /// <param name="esColumn">Column, containing target value.</param>
        /// <param name="bIsConsolidated">Specifies if target cell is consolidated intersection</param>
        /// <param name="bClear">'True' if needs to clear cell, otherwise 'False'</param>
        /// <param name="bSpreadConsolidations">'True' if cell should be spread in case if it's consolidated, otherwise 'False'</param>
        /// <param name="errorList">List of encountered errors.</param>
        /// <param name="rowNumber">Row number.</param>
        private string CubeWrite(IntPtr hWorkPool, IntPtr hWriteStatusPool, IntPtr hCube, IntPtr[] aTuple, ESColumn esColumn, bool bIsConsolidated, bool bClear, bool bSpreadConsolidations, ref ErrorList errorList, int rowNumber)
        {
            string sReturn = "";
            IntPtr hVal = IntPtr.Zero;
            IntPtr hRet = IntPtr.Zero;

            // Every element of the tuple must be resolved before anything is written. A missing
            // element throws an error that names the row and the elements that were found.
            ValidateTupleOrThrow(hWorkPool, aTuple, rowNumber); // If tuples is not well defined - error row

            sReturn = WritebackValueGet(hWorkPool, esColumn, bClear, out hVal);

            // hVal stays zero only if WritebackValueGet returns before creating a value handle.
            // That happens on its early returns, when ConvertToTM1Value fails, and then no cell is
            // written.
            if (hVal == IntPtr.Zero) // Value is blank
            {
                return sReturn;
            }

            // The branch checks the column's declared SourceDataType, not the type
            // WritebackValueGet inferred. An Undefined column holding text therefore goes down the
            // numeric path below, even though its hVal is a string.
            if (esColumn.SourceDataType == ESDataType.String)
            {
                hRet = TM1CubeCellValueSet(hWriteStatusPool, hCube, aTuple, hVal);
            }
            else
            {
                int numOfArrays = 1;
                int i = 0;

                IntPtr[] hCellArrays = new IntPtr[numOfArrays];
                IntPtr hCurrentCell = IntPtr.Zero;

                if (bIsConsolidated) // and we need to spread
                {
                    // A consolidated cell cannot take a direct value. When spreading is off, the
                    // write is skipped and the computed value is still returned to the caller.
                    if (bSpreadConsolidations == false)
                    {
                        return sReturn;
                    }
                    // spread the data into the cube
                    // create the TM1ARRAY of the following format
                    // <cube> <element-1> <element-2> ... <element-N> <spread-option> <intersection-value - the value to spread>
                    // <spread-option>: Choose "C" to spread normally, and  "R" to allocate "ByRepeat", and "P" to allocate by proportion.
                    //  Add LS to the option to cause a "leaf-set" spread, which will only update existing non-null leaf cells.
                    //  If you want a leaf-set spread based on proportion, then enter a value of "LS+*" preceding the amount to spread.  

                    IntPtr[] aIntersection = new IntPtr[aTuple.Length + 1];

                    aIntersection[0] = hCube;

                    for (int j = 0; j < aTuple.Length; j++)
                    {
                        aIntersection[j + 1] = aTuple[j];
                    }

                    hCellArrays[i] = TM1ValArray(hWorkPool, aIntersection, ((ulong)(aIntersection.Length)));


                    // If value is zero we do clear
                    if (Convert.ToDouble(sReturn) == (double)0)
                    {
                        hRet = TM1CubeCellSpread(hWriteStatusPool, hCellArrays, TM1ArrayNull(), "C");
                    }
                    else
                    {
                        // The spread option "P" followed by the amount spreads the new total over
                        // the leaf cells in proportion to their current values. Because the amount
                        // is appended straight after the option letter, sReturn must be the
                        // round-trip numeric string ("R" format) that WritebackValueGet builds.
                        hRet = TM1CubeCellSpread(hWriteStatusPool, hCellArrays, TM1ArrayNull(), "P" + sReturn);

                        // Unfortunately TM1 Proportional Spread does not write data back if destination cells are empty
                        // So we need to validate if destination cell is empty and spread the new value as a leaf-set spread.
                        if (!TM1IsError(hRet))
                        {
                            // A proportional spread has nothing to scale when every leaf below the
                            // intersection is zero, so the cell is read back after the spread. If
                            // it still reads 0, the value is spread again below as a leaf-set
                            // proportional spread ("LS+*" before the amount).
                            hCurrentCell = TM1CubeCellValueGet(hWorkPool, hCube, aTuple);
                            if (!TM1IsError(hCurrentCell))
                            {
                                if (TM1ValRealGet(hCurrentCell) == (double)0)
                                {
                                    hRet = TM1CubeCellSpread(hWriteStatusPool, hCellArrays, TM1ArrayNull(), "LS+*" + sReturn);
                                }
                            }
                        }
                    }
                }
                else // straight forward value assignment
                {
                    hRet = TM1CubeCellValueSet(hWriteStatusPool, hCube, aTuple, hVal);
                }
            }
            if (hRet != IntPtr.Zero && TM1IsError(hRet))
            {
                throw new Exception("Unable to perform writeback on row " + rowNumber + ". " + TM1ValErrorString(hRet));
            }
            return sReturn;
        }

        #endregion Cube write


        #region TM1 Cube Create

        /// <summary>
        /// This function will create a cube on a given TM1 server
        /// </summary>
        /// <param name="cubeName">name of the cube to be created</param>
        /// <param name="dimensions">array of dimension</param>
        protected void TM1CubeCreate(string cubeName, string[] dimensions)
        {
            Error error = null;
            TM1CubeCreate(cubeName, dimensions, ref error);
        }

        /// <summary>
        /// This function will create a cube on a given TM1 server
        /// </summary>
        /// <param name="cubeName">name of the cube to be created</param>
        /// <param name="dimensions">array of dimension</param>
        /// <param name="errorInfo">error object</param>
        protected void TM1CubeCreate(string cubeName, string[] dimensions, ref Error errorInfo)
        {
            if (_use_OData)
            {
                _oDataNet.TM1CubeCreate(cubeName, dimensions.ToList());
                return;
            }
            IntPtr hPool = IntPtr.Zero;
            try
            {
                hPool = TM1ValPoolCreate();
                // The handles are kept in the same order as the names, so the cube's dimension
                // order follows the dimensions array.
                IntPtr[] hCreTup = new IntPtr[dimensions.GetLength(0)];
                // find the dimension object on the server
                for (int i = 0; i < dimensions.Length; i++)
                {
                    hCreTup[i] = TM1ObjectListHandleByNameGet(hPool, this.hServer, TM1ServerDimensions(), dimensions[i]);
                    // make sure the dimension was found
                    if (hCreTup[i] == IntPtr.Zero || TM1IsError(hCreTup[i]))
                        throw new Exception("Dimension [" + dimensions[i] + "] not found or could not be accessed.");
                }

                // insert the cube
                IntPtr hCube = TM1CubeCreate(hPool, this.hServer, hCreTup);

                // register the object into the TM1 server
                TM1ObjectRegister(hPool, this.hServer, hCube, cubeName);
            }
            catch (Exception ex)
            {
                if (errorInfo != null)
                    errorInfo = new Error("", ex.Message, ex);
                else
                    throw new Exception("Unable to create a cube.    [" + ex.Message + "]", ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }

        }

        #endregion TM1 Cube Create

        #region TM1 Cube Delete

        /// <summary>
        /// This function will delete a cube from the TM1 server
        /// </summary>
        /// <param name="cubeName">Cube name</param>
        protected void TM1CubeDelete(string cubeName)
        {
            Error error = null;
            TM1CubeDelete(cubeName, ref error);
        }

        /// <summary>
        /// This function will delete a cube from the TM1 server
        /// </summary>
        /// <param name="cubeName">Cube name</param>
        /// <param name="errorInfo">error object</param>
        protected void TM1CubeDelete(string cubeName, ref Error errorInfo)
        {
            IntPtr hPool = IntPtr.Zero;
            if (_use_OData)
            {
                _oDataNet.TM1CubeDelete(cubeName);
                return;
            }
            try
            {
                hPool = TM1ValPoolCreate();
                // get a handle to the cube that needs to be deleted
                IntPtr hCube = TM1ObjectListHandleByNameGet(hPool, this.hServer, TM1ServerCubes(), cubeName);
                // delete the cube if its found
                if (hCube != IntPtr.Zero)
                    TM1ObjectDelete(hPool, hCube);
            }
            catch (Exception ex)
            {
                if (errorInfo != null)
                    errorInfo = new Error("", ex.Message, ex);
                else
                    TM1ErrorException(ex.Message, true, ex);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        #endregion TM1 Cube Delete

        public void DebugTM1ValType(IntPtr hTM1Val)
        {
            DebugTM1ValType(hTM1Val, "");
        }

        private void DebugTM1ValType(IntPtr hTM1Val, string Prefix)
        {
        }


        /// <summary>
        /// Updates and existing dimension with new elements, based on the diff between the existing and the new dimension.
        /// </summary>
        /// <param name="hWorkPool">Handle to TM1 workpool.</param>
        /// <param name="hOldDim">Handle to existing dimension.</param>
        /// <param name="hNewDim">Handle to the dimension that should replace the existing.</param>
        /// <remarks>
        /// This function needs the dimension to be locked for update in the TM1 server before doing
        /// the update operation. Suggestion to add the dimension to the OLAP workpool <see cref="TM1ObjectWorkpoolAdd"/>
        /// since the workpool will clear the lock the dimension when the pool is destroyed even if commit is not called.
        /// </remarks>
        public void TM1DimensionUpdate(IntPtr hWorkPool, IntPtr hOldDim, IntPtr hNewDim)
        {
            IntPtr hRet = IntPtr.Zero;
            try
            {
                hRet = _dllTM1DimensionUpdate(hWorkPool, hOldDim, hNewDim);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to update dimension.    [" + ex.Message + "]", ex.InnerException);
            }

            // A zero return is treated as success. Only an error value throws.
            if (hRet != IntPtr.Zero && TM1IsError(hRet))
            {
                throw new Exception("Unable to update dimension. " + TM1ValErrorString(hRet));
            }
        }
    }
}

/*
 * Wraps native TM1 API calls in managed methods for three jobs: building, reading and detaching
 * cube rules, listing and managing sandboxes, and opening the server connection. The rule methods
 * and the connection-object methods first check _use_OData and, when it is set, hand the job to
 * _oDataNet instead of the native calls. The native paths share the hServer handle that the
 * connect methods set, so a connect must succeed before any rule or sandbox call. Operations that
 * need temporary TM1 values create a work pool and destroy it in a finally block, so value handles
 * made from that pool are valid only inside that call. Sandbox methods refuse to run when
 * _API_Minor_Version is below 5, and native failures are rewrapped into exceptions whose message
 * names the step that failed.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Data;
using System.Linq;

using EvviTix.ES;

using ESObjects;
using RenneNia;
using System.ComponentModel.Design;


namespace TM1APINet
{
    public partial class TM1APINetManager
    {

        #region Rules

        // attaches a rule to a specific cube. returns true if successful.
        protected bool TM1RuleAttach(IntPtr hPool, IntPtr hRule)
        {
            // The native attach result comes back as a value handle, and TM1ValBoolGet turns it
            // into the returned bool. A native call that throws is rethrown with the step name;
            // only the original's inner exception is kept as the cause, not the caught exception
            // itself.
            IntPtr hResponse = IntPtr.Zero;
            try
            {
                hResponse = _dllTM1RuleAttach(hPool, hRule);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to attach rule.  [" + ex.Message + "]", ex.InnerException);
            }
            return TM1ValBoolGet(hResponse);
        }

        // checks if the rule is valid for its cube. returns true if successful.
        protected bool TM1RuleCheck(IntPtr hPool, IntPtr hRule)
        {
            // Runs the server-side check on the rule handle. False means the rule has an error,
            // and the caller can then read the error line and message from the rule's error
            // properties, as TM1RuleCreate does.
            bool bResult = false;
            try
            {
                bResult = TM1ValBoolGet(_dllTM1RuleCheck(hPool, hRule));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to attach rule.  [" + ex.Message + "]", ex.InnerException);
            }
            return bResult;
        }

        // creates a new, empty rule.
        protected IntPtr TM1RuleCreateEmpty(IntPtr hPool, IntPtr hCube, IntPtr hType)
        {
            // The native handle is returned as it comes, with no test here. Callers must compare
            // it with IntPtr.Zero themselves, as TM1RuleCreate does. TM1RuleCreate passes the
            // calculation rule type as hType.
            IntPtr hResponse = IntPtr.Zero;

            try
            {
                hResponse = _dllTM1RuleCreateEmpty(hPool, hCube, hType);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create empty rule.  [" + ex.Message + "]", ex.InnerException);
            }

            return hResponse;
        }

        // detaches a rule from a cube.
        protected void TM1RuleDetach(IntPtr hPool, IntPtr hRule)
        {
            // Used by TM1RuleDelete with the rule handle it read from the cube's rule property.
            // Only an exception from the native call is reported from here.
            IntPtr hResponse = IntPtr.Zero;

            try
            {
                hResponse = _dllTM1RuleDetach(hPool, hRule);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to detach rule.  [" + ex.Message + "]", ex.InnerException);
            }
        }

        // returns the rule string at the specific line.
        protected string TM1RuleLineGet(IntPtr hPool, IntPtr hRule, int iPosition)
        {
            // iPosition is 1-based, because callers pass i + 1. It is wrapped in an index value in
            // hPool before the call, and the returned string value handle is read into a managed
            // string.
            string sRuleLine = string.Empty;
            try
            {
                sRuleLine = TM1ValStringGet(_dllTM1RuleLineGet(hPool, hRule, TM1ValIndex(hPool, iPosition)));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to detach rule.  [" + ex.Message + "]", ex.InnerException);
            }
            return sRuleLine;
        }

        // inserts a rule string at the specific line.
        protected void TM1RuleLineInsert(IntPtr hPool, IntPtr hRule, int iPosition, string sLine)
        {
            // Each call puts sLine at iPosition, so TM1RuleCreate builds the rule top to bottom by
            // inserting at 1, then 2, and so on. Both the position and the text are converted to
            // TM1 values before the native call.
            IntPtr hResponse = IntPtr.Zero;
            try
            {
                _dllTM1RuleLineInsert(hPool, hRule, TM1ValIndex(hPool, iPosition), TM1ValString(sLine));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to insert line into the rule.  [" + ex.Message + "]", ex.InnerException);
            }
        }

        // creates a rule for a specific cube. throws an exception if anything goes wrong.
        protected void TM1RuleCreate(string cubeName, string rule)
        {
            // Passing a null Error makes the full overload rethrow instead of filling an error
            // object, so this form always reports failure by exception.
            RenneNia.Error error = null;
            TM1RuleCreate(cubeName, rule, ref error);
        }

        // creates a rule for a specific cube. 
        protected void TM1RuleCreate(string cubeName, string rule, ref RenneNia.Error errorInfo)
        {
            // On the OData path the whole rule text goes to _oDataNet in one call. There is no
            // work pool, no line splitting and no rule check here.
            if (_use_OData)
            {
                _oDataNet.TM1CubeRuleCreate(cubeName, rule);
                return;
            }

            IntPtr hRule = IntPtr.Zero;
            IntPtr hWorkPool = IntPtr.Zero;

            try
            {
                // Every value handle made below lives in this pool, which the finally block
                // destroys on every path, including the early throws.
                hWorkPool = TM1ValPoolCreate();
                // The cube is looked up by name in the server's cube list. A zero handle means
                // there is no such cube or it could not be accessed.
                IntPtr hCube = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), cubeName);
                if (hCube == IntPtr.Zero)
                {
                    throw new Exception("Error occured while creating rule [" + rule + "]. Error received: cube [" + cubeName + "] is not found or could not be accessed.");
                }

                // A new, empty calculation rule is made for the cube. Its lines are added next,
                // and it goes onto the cube only through the attach call further down.
                hRule = TM1RuleCreateEmpty(hWorkPool, hCube, _dllTM1TypeRuleCalculation());
                // A zero handle is the only failure sign TM1RuleCreateEmpty gives, so it is tested
                // here before any line is inserted.
                if (hRule == IntPtr.Zero)
                {
                    throw new Exception("Exception occured while creating rule for cube [" + cubeName + "]. Error received: Unable to create a blank rule.");
                }
                // Lines are split on '\n' only, so a rule with '\r\n' endings keeps a trailing
                // '\r' on each inserted line. Example: 'A;\nB;' gives two chunks, inserted at
                // positions 1 and 2.
                string[] ruleChunks = rule.Split('\n');
                for (int i = 0; i < ruleChunks.Length; i++)
                {
                    // HTML-escaped angle brackets are turned back into '<' and '>' on each line
                    // before it is inserted. For example, 'IF(a &lt; b, 1, 0)' reaches the server
                    // as 'IF(a < b, 1, 0)'.
                    TM1RuleLineInsert(hWorkPool, hRule, i + 1, ruleChunks[i].Replace("&lt;", "<").Replace("&gt;", ">"));

                }

                string ruleFeedback = "";
                // A failed check does not stop the run. The error line number and message are read
                // from the rule's error properties and kept, the rule is still attached, and only
                // afterwards is this text thrown.
                if (!TM1RuleCheck(hWorkPool, hRule))
                {
                    ruleFeedback = string.Format("Line {0}: {1}. Rule could not be attached to the cube, but changes were saved.", TM1ValIndexGet(TM1ObjectPropertyGet(hWorkPool, hRule, TM1RuleErrorLine())), TM1ValStringGet(TM1ObjectPropertyGet(hWorkPool, hRule, TM1RuleErrorString())));
                }

                // Attach is tried even after a failed check. A false result here throws before the
                // saved check feedback is used, so an attach failure takes precedence over the
                // check message.
                if (!TM1RuleAttach(hWorkPool, hRule))
                {
                    throw new Exception("Exception occured while attaching a rule to cube [" + cubeName + "].");
                }

                // Reached only after a successful attach. Non-empty feedback means the check
                // failed, so the caller still gets an exception even though the rule is on the
                // cube.
                if (!String.IsNullOrEmpty(ruleFeedback))
                {
                    throw new Exception(ruleFeedback);
                }
                return;
            }
            catch (Exception ex)
            {
                // A caller that passes a non-null Error gets a new Error built from the message
                // and the exception, replacing the one it passed in, and no exception escapes.
                // With null, the exception is rethrown. In both cases the finally block still
                // destroys the pool.
                if (errorInfo != null)
                    errorInfo = new Error("", ex.Message, ex);
                else
                    throw ex;
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        // detaches a rule from a specific cube. throws an exception if anything goes wrong.
        protected void TM1RuleDelete(string cubeName, string rule)
        {
            // The null Error means every failure comes back as an exception, just as in the
            // one-line TM1RuleCreate overload.
            RenneNia.Error error = null;
            TM1RuleDelete(cubeName, rule, ref error);
        }

        // detaches a rule from a specific cube.
        protected void TM1RuleDelete(string cubeName, string rule, ref RenneNia.Error errorInfo)
        {
            // The OData path needs only the cube name and returns without creating a pool.
            if (_use_OData)
            {
                _oDataNet.TM1CubeRuleDelete(cubeName);
                return;
            }

            IntPtr hRule = IntPtr.Zero;
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {
                hWorkPool = TM1ValPoolCreate();
                IntPtr hCube = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), cubeName);
                if (hCube == IntPtr.Zero)
                {
                    throw new Exception("Error occured while creating rule. Error received: cube [" + cubeName + "] is not found or could not be accessed.");
                }

                // The rule now on the cube is read through the cube's rule property. A zero handle
                // means there is no rule to detach, or it could not be read.
                hRule = TM1ObjectPropertyGet(hWorkPool, hCube, TM1CubeRule());
                if (hRule == IntPtr.Zero)
                {
                    throw new Exception("Unable to access rule for cube [" + cubeName + "].");
                }

                // Detaching is the only change made. Failures follow the same null-or-not Error
                // rule as TM1RuleCreate.
                TM1RuleDetach(hWorkPool, hRule);
                return;
            }
            catch (Exception ex)
            {
                if (errorInfo != null)
                    errorInfo = new Error("", ex.Message, ex);
                else
                    throw ex;
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Gets IBM TM1 rule definition for a given cube
        /// </summary>
        /// <param name="CubeName"></param>
        /// <returns></returns>
        public ESRuleDefn TM1CubeRuleDefnGet(string CubeName)
        {
            // A pool is created only on the native path, and the same flag guards its destruction.
            // With OData the zero handle is passed through and never destroyed.
            IntPtr hWorkPool = IntPtr.Zero;
            try
            {
                if (!_use_OData)
                {
                    hWorkPool = TM1ValPoolCreate();
                }
                // The pool handle, which is zero on the OData path, goes to the protected
                // overload. That overload returns before using it when OData is on.
                return TM1CubeRuleDefnGet(hWorkPool, CubeName);
            }
            finally
            {
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(hWorkPool);
                }
            }

        }

        /// <summary>
        /// Gets IBM TM1 rule defintion for a given cube
        /// </summary>
        /// <param name="hWorkPool"></param>
        /// <param name="cubeName"></param>
        /// <returns></returns>
        protected ESRuleDefn TM1CubeRuleDefnGet(IntPtr hWorkPool, string cubeName)
        {
            // An empty definition is built first, so a cube without a readable rule returns an
            // object rather than null.
            ESRuleDefn ret = new ESRuleDefn();
            if (_use_OData)
            {
                // The OData result is returned in place of the empty definition created above.
                return _oDataNet.TM1RuleDefnGet(cubeName);
            }

            IntPtr hCube = IntPtr.Zero;
            IntPtr hRule = IntPtr.Zero;

            // The pool belongs to the caller, so every value handle made here is freed only when
            // the caller destroys that pool.
            hCube = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), cubeName);

            // A zero handle and an error handle are reported separately; only the error case
            // carries the server's error text.
            if (hCube == IntPtr.Zero)
            {
                throw new Exception("Cube [" + cubeName + "] was not found or could not be accessed.");
            }

            if (TM1IsError(hCube))
            {
                throw new Exception("Error occured while accessing cube [" + cubeName + "]. Error received: " + TM1ValErrorString(hCube));
            }

            hRule = TM1ObjectPropertyGet(hWorkPool, hCube, TM1CubeRule());
            // A missing or error rule handle is not treated as a failure here. The method then
            // returns the empty definition, with CubeName not set.
            if (hRule != IntPtr.Zero && !TM1IsError(hRule))
            {
                ret.CubeName = cubeName;

                // The line count is read from the rule's number-of-lines property, and lines are
                // then fetched by 1-based positions from 1 to that count.
                IntPtr hLinesProp = TM1ObjectPropertyGet(hWorkPool, hRule, TM1RuleNofLines());
                int iLinesCount = TM1ValIndexGet(hLinesProp);

                for (int i = 0; i < iLinesCount; i++)
                {
                    // Lines are joined with '\n' between them but not after the last one. Example:
                    // lines 'A', 'B' and '' give 'A\nB\n' before the trim below and 'A\nB' after
                    // it.
                    ret.Rule += TM1RuleLineGet(hWorkPool, hRule, i + 1);
                    if (i < iLinesCount - 1) { ret.Rule += "\n"; }
                }

                // trim the newline from end
                ret.Rule = ret.Rule.TrimEnd('\n', '\r');
            }
            return ret;
        }

        #endregion

        /// ********************************************************************
        /// /Sandbox Methods
        /// 
        /// ********************************************************************


        /// <summary>
        /// Returns list of ESSandbox object
        /// </summary>
        /// <returns></returns>
        public List<ESSandbox> TM1ServerSandboxes()
        {
            // Like every sandbox method here, this refuses to run when the loaded API's minor
            // version is below 5.
            if (_API_Minor_Version < 5)
            {
                throw new Exception("Sandbox methods not supported by this API version.");
            }
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hSandbox = IntPtr.Zero;
            IntPtr hSandboxes = IntPtr.Zero;

            List<ESSandbox> lstSandBoxes = new List<ESSandbox>();

            try
            {
                hWorkPool = TM1ValPoolCreate();
                // The sandbox list handle made in the work pool is used only to get the count.
                // Each entry below is fetched with a new list handle.
                hSandboxes = _dllTM1ServerSandboxes(hWorkPool, hServer);
                int nofSandboxes = TM1ObjectPrivateListCountGet(hWorkPool, hServer, hSandboxes);
                for (int i = 0; i < nofSandboxes; i++)
                {
                    // Entries are taken by 1-based index. The list handle for each lookup is made
                    // by passing hConnectUser, not hWorkPool, as the first argument.
                    hSandbox = TM1ObjectPrivateListHandleByIndexGet(hWorkPool, hServer, _dllTM1ServerSandboxes(hConnectUser, hServer), i + 1);
                    // The first error handle ends the loop without throwing, so the returned list
                    // holds only the sandboxes read before that point.
                    if (TM1IsError(hSandbox)) { break; }

                    string sSandboxName = TM1ObjectNameGet(hWorkPool, hSandbox);
                    ESSandbox oESSandbox = new ESSandbox();
                    oESSandbox.Name = sSandboxName;
                    // The name also serves as the ID. IsSandboxUpdated is true for every non-empty
                    // name other than 'base' in any letter case; for example, 'Base' gives false
                    // and 'Plan1' gives true.
                    oESSandbox.ID = sSandboxName;
                    oESSandbox.IsSandboxUpdated = false;
                    if (!string.IsNullOrEmpty(sSandboxName) && sSandboxName.ToLower() != "base")
                    {
                        oESSandbox.IsSandboxUpdated = true;
                    }

                    lstSandBoxes.Add(oESSandbox);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a native exception, is rethrown with the step name, and
                // the partly built list is not returned.
                throw new Exception("Unable to get the sandbox list.   [" + ex.Message + "]", ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
            return lstSandBoxes;
        }

        /// <summary>
        /// Returns the active sandbox name
        /// </summary>
        /// <returns></returns>
        public string TM1SandboxGetActive()
        {
            if (_API_Minor_Version < 5)
            {
                throw new Exception("Sandbox methods not supported by this API version.");
            }

            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hSandbox = IntPtr.Zero;
            try
            {
                hWorkPool = TM1ValPoolCreate();
                // The active sandbox of the current server is read. An error handle makes the
                // method return an empty string instead of throwing.
                hSandbox = _dllTM1ServerActiveSandboxGet(hWorkPool, hServer);
                if (!TM1IsError(hSandbox))
                { return TM1ObjectNameGet(hWorkPool, hSandbox); }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the active sandbox.   [" + ex.Message + "]", ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
            return "";
        }

        /// <summary>
        /// sets the active sandbox to a specific sandbox.
        /// pass "" for base
        /// For API 9.5, be sure to pass null or "[Base]".
        /// </summary>
        /// <param name="sSandboxName"></param>
        public void TM1SandboxSetActive(string sSandboxName)
        {
            if (_API_Minor_Version < 5)
            {
                throw new Exception("Sandbox methods not supported by this API version.");
            }

            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hSandbox = IntPtr.Zero;
            try
            {
                hWorkPool = TM1ValPoolCreate();
                // '[Base]' in any letter case becomes null, and null or empty then selects the
                // base model handle. So '', null and '[BASE]' all activate the base model.
                if (sSandboxName != null && sSandboxName.ToLower() == "[base]") { sSandboxName = null; }
                if (string.IsNullOrEmpty(sSandboxName))
                {
                    hSandbox = TM1BaseModel();
                }
                else
                {
                    hSandbox = TM1SandboxGet(hWorkPool, sSandboxName);
                }
                // A named sandbox that cannot be found has already thrown in TM1SandboxGet, so
                // this check matters only for the base model handle. When the handle is an error,
                // the active sandbox is left unchanged and no exception is raised.
                if (!TM1IsError(hSandbox))
                {
                    _dllTM1ServerActiveSandboxSet(hWorkPool, hServer, hSandbox);
                }
            }
            catch (Exception ex)
            {
                // The message names the requested sandbox. After the '[Base]' mapping above, that
                // name shows as empty brackets.
                throw new Exception("Error occured while setting the active sandbox to ["+ sSandboxName  +"] - " + ex.Message, ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// merges the sandbox into base.
        /// </summary>
        /// <param name="SandboxName"></param>
        public void TM1SandboxCommit(string SandboxName)
        {
            if (_API_Minor_Version < 5)
            {
                throw new Exception("Sandbox methods not supported by this API version.");
            }
            // Commit is a merge of the named sandbox into the base model. A null target makes
            // TM1SandboxMerge use the base model, and an empty or '[Base]' source falls back to
            // the active sandbox.
            TM1SandboxMerge(SandboxName, null);
        }

        /// <summary>
        /// deletes the specified sandbox.
        /// </summary>
        /// <param name="SandboxName"></param>
        public void TM1SandboxDelete(string SandboxName)
        {
            if (_API_Minor_Version < 5)
            {
                throw new Exception("Sandbox methods not supported by this API version.");
            }

            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hSandbox = IntPtr.Zero;
            IntPtr hDestroyed = IntPtr.Zero;
            try
            {
                hWorkPool = TM1ValPoolCreate();

                // An empty or null name returns at once without error. The finally block still
                // destroys the pool created above.
                if (string.IsNullOrEmpty(SandboxName)) { return; }

                // A name that cannot be found throws here, so the destroy call below only ever
                // receives a sandbox handle that was found.
                hSandbox = TM1SandboxGet(hWorkPool, SandboxName);

                // The sandbox is removed through the generic object destroy call, and an error
                // value becomes an exception with the server's error text. This method has no
                // catch block, so failures reach the caller without being rewrapped.
                hDestroyed = _dllTM1ObjectDestroy(hWorkPool, hSandbox);
                if (TM1IsError(hDestroyed))
                {
                    throw new Exception("Unable to delete sandbox [" + SandboxName + "] - " + TM1ValErrorString(hDestroyed));
                }
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Resets all the changes in sandbox
        /// If sandbox name is not specified or is null or empty then it takes the active sandbox 
        /// 
        /// </summary>
        /// <param name="SandboxName"></param>
        public void TM1SandboxReset(string SandboxName)
        {
            if (_API_Minor_Version < 5)
            {
                throw new Exception("Sandbox methods not supported by this API version.");
            }

            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hSandbox = IntPtr.Zero;
            IntPtr hresult = IntPtr.Zero;
            try
            {

                hWorkPool = TM1ValPoolCreate();
                //If the sandbox name is not sent then default to the active sandbox 
                if (string.IsNullOrEmpty(SandboxName))
                {
                    // With no name given, the active sandbox is reset. If the active-sandbox
                    // lookup returns an empty string, TM1SandboxGet below throws 'Blank sandbox
                    // name specified.', and the reset ends in an exception.
                    SandboxName = TM1SandboxGetActive();
                }
                hSandbox = TM1SandboxGet(hWorkPool, SandboxName);

                // All pending changes of the sandbox are discarded on the server. An error value
                // throws, and the catch rewraps it, so that message appears nested inside the
                // outer one.
                hresult = _dllTM1ServerSandboxDiscardAllChanges(hWorkPool, hSandbox);
                if (TM1IsError(hresult))
                {
                    throw new Exception("Unable to discard changes for sandbox [" + SandboxName + "] - " + TM1ValErrorString(hresult));
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while trying to reset sandbox [" + SandboxName + "] - " + ex.Message, ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Merges a certain sandbox into another sandbox. Pass null or "[Base]" for the base model.
        /// FromSandbox - Name of the sandbox to merge. If this is null or empty then it will take the current active sandbox. 
        /// IntoSandbox - Name of the sandbox to merge into. If this is null or empty then it will take the base model
        /// </summary>
        /// <param name="FromSandbox"></param>
        /// <param name="IntoSandbox"></param>
        public void TM1SandboxMerge(string FromSandbox, string IntoSandbox)
        {
            if (_API_Minor_Version < 5)
            {
                throw new Exception("Sandbox methods not supported by this API version.");
            }
            IntPtr hFromSandbox = IntPtr.Zero;
            IntPtr hIntoSandbox = IntPtr.Zero;
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hResponse = IntPtr.Zero;

            try
            {
                hWorkPool = TM1ValPoolCreate();

                // '[Base]' as a source becomes null and is then replaced by the active sandbox
                // name. For example, FromSandbox '[base]' with 'Plan1' active merges Plan1.
                if (FromSandbox != null && FromSandbox.ToLower() == "[base]") { FromSandbox = null; }
                if (string.IsNullOrEmpty(FromSandbox))
                {
                    FromSandbox = TM1SandboxGetActive();  //takes the name of the active sandbox
                }
                hFromSandbox = TM1SandboxGet(hWorkPool, FromSandbox);
                // The target follows the same '[Base]' rule, but null or empty selects the base
                // model handle directly, not the active sandbox.
                if (IntoSandbox != null && IntoSandbox.ToLower() == "[base]") { IntoSandbox = null; }
                if (string.IsNullOrEmpty(IntoSandbox))
                {
                    hIntoSandbox = TM1BaseModel();
                }
                else
                {
                    hIntoSandbox = TM1SandboxGet(hWorkPool, IntoSandbox);
                }

                IntPtr hrefData = TM1ValIndex(hWorkPool, 1);
                // The merge result is a value handle. An error value throws with the server text
                // and both names; a base target shows as empty brackets because IntoSandbox was
                // set to null.
                hResponse = _dllTM1ServerSandboxMerge(hWorkPool, hFromSandbox, hIntoSandbox, hrefData);
                if (TM1IsError(hResponse))
                {
                    throw new Exception("Unable to merge sandbox [" + FromSandbox + "] into [" + IntoSandbox + "] - " + TM1ValErrorString(hResponse));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while trying to merge sandbox [" + FromSandbox + "] into [" + IntoSandbox + "] - " + ex.Message, ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }



        /// <summary>
        /// This function returns the view from the specified sandbox
        /// </summary>
        /// <param name="CubeName"></param>
        /// <param name="ViewName"></param>
        /// <param name="UseLabels"></param>
        /// <param name="SandboxName"></param>
        /// <returns></returns>
        public ESView TM1SandboxView(string CubeName, string ViewName, bool UseLabels, string SandboxName)
        {
            // The previous active sandbox is read here and restored once the view has been read.
            string currentSandboxName = TM1SandboxGetActive();
            // This switch is made before the try, so the restore in finally runs only if the
            // switch did not throw. A null, empty or '[Base]' SandboxName activates the base
            // model.
            TM1SandboxSetActive(SandboxName);
            try
            {
                ESViewDefn defn = new ESViewDefn();
                defn.CubeName = CubeName;
                defn.ViewName = ViewName;
                defn.UseLabels = UseLabels;
                defn.SandboxName = SandboxName;
                return TM1ViewByDefn(defn,false);
            }
            finally
            {
                // Runs whether or not reading the view throws, so the active sandbox is set back
                // to the one read at the start. If that read returned an empty string, this
                // activates the base model.
                TM1SandboxSetActive(currentSandboxName);
            }
        }

        /// <summary>
        /// This function returns the view from the specified sandbox
        /// </summary>
        /// <param name="ViewDefnXML"></param>
        /// <param name="SandboxName"></param>
        public void TM1SandboxViewByXML(string ViewDefnXML, string SandboxName)
        {
        }

        /// <summary>
        /// Creates a new sandbox
        /// </summary>
        /// <param name="sSandboxName">Name of the TM1 sandbox to create</param>
        /// <param name="BasedOn">Name of the TM1 sandbox that this TM1 sandbox should be based on. If not specified then it
        /// basdes the new sandbox on the BASE model</param>
        public void TM1SandboxCreate(string sSandboxName, string BasedOn)
        {
            if (_API_Minor_Version < 5)
            {
                throw new Exception("Sandbox methods not supported by this API version.");
            }

            IntPtr hSandbox = IntPtr.Zero;
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hBasedOn = IntPtr.Zero;
            try
            {
                hWorkPool = TM1ValPoolCreate();

                // A name that already exists is refused before any native create call.
                // TM1SandboxExists treats an empty or '[Base]' name as existing, so those names
                // are refused too.
                if (TM1SandboxExists(hWorkPool, sSandboxName) == true)
                {
                    throw new Exception("Sandbox [" + sSandboxName + "] already exists.");
                }

                // A '[Base]', null or empty BasedOn creates the sandbox from the base model. Any
                // other name must already exist, and that sandbox is cloned.
                if (BasedOn != null && BasedOn.ToLower() == "[base]") { BasedOn = null; }
                if (string.IsNullOrEmpty(BasedOn))
                {
                    //basing on the BASE model
                    hSandbox = _dllTM1ServerSandboxCreate(hWorkPool, hServer, TM1ValString(sSandboxName));
                }
                else
                {
                    //checking that the sandbox we'll base this new sandbox on actually exists
                    if (TM1SandboxExists(hWorkPool, BasedOn) == false)
                    {
                        throw new Exception("Sandbox [" + BasedOn + "] does not exist.");
                    }

                    hBasedOn = TM1SandboxGet(hWorkPool, BasedOn);
                    hSandbox = _dllTM1ServerSandboxClone(hWorkPool, hBasedOn, TM1ValString(sSandboxName));
                }

                // Both create and clone return a value handle that may be an error. For a
                // base-model create, BasedOn is null at this point, so the message shows empty
                // brackets.
                if (TM1IsError(hSandbox))
                {
                    throw new Exception("Unable to create sandbox [" + sSandboxName + "] from [" + BasedOn + "] - " + TM1ValErrorString(hSandbox));

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while creating sandbox [" + sSandboxName + "] from sandbox [" + BasedOn + "] - " + ex.Message, ex.InnerException);

            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Returns true if a sandbox exists and false otherwise.
        /// </summary>
        /// <param name="sSandboxName"></param>
        /// <returns></returns>
        protected bool TM1SandboxExists(IntPtr hWorkPool, string sSandboxName)
        {
            if (_API_Minor_Version < 5)
            {
                throw new Exception("Sandbox methods not supported by this API version.");
            }

            IntPtr hSandbox = IntPtr.Zero;
            bool retValue = false;
            try
            {          
                // The checks run in this order. '[base]' in any letter case, or an empty name,
                // counts as the base model and returns true. A zero lookup handle returns false,
                // and so does an error handle.
                if (sSandboxName.ToLower() == "[base]") { sSandboxName = null; }
                if (string.IsNullOrEmpty(sSandboxName))
                {   //"" is base model
                    return true;
                }

                // The lookup uses a sandbox list made in the caller's pool, so no pool is created
                // or destroyed here.
                hSandbox = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hServer, _dllTM1ServerSandboxes(hWorkPool, hServer), sSandboxName);
                if (hSandbox == IntPtr.Zero)
                {
                    return false;
                }
                if (!TM1IsError(hSandbox)) { retValue = true; }
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while trying determine existence of sandbox [" + sSandboxName + "] - " + ex.Message, ex.InnerException);

            }

            return retValue;
        }

        /// <summary>
        /// Akin to the TM1CubeHandle function
        /// Takes a sandbox name and returns it's handle.
        /// </summary>
        /// <param name="sSandboxName"></param>
        /// <returns></returns>
        protected IntPtr TM1SandboxGet(IntPtr hWorkPool, string sSandboxName)
        {
            if (_API_Minor_Version < 5)
            {
                throw new Exception("Sandbox methods not supported by this API version.");
            }

            IntPtr hSandbox = IntPtr.Zero;
            try
            {
                // TM1SandboxSetActive, TM1SandboxMerge and TM1SandboxCreate resolve empty or
                // '[Base]' names to the base model themselves before calling, because a blank name
                // is rejected here.
                if (string.IsNullOrEmpty(sSandboxName))
                {
                    throw new Exception("Blank sandbox name specified.");
                }

                hSandbox = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hServer, _dllTM1ServerSandboxes(hWorkPool, hServer), sSandboxName);
                // A zero handle and an error handle both count as not found. The returned handle
                // is therefore always a sandbox that was found, valid for as long as hWorkPool
                // lives.
                if (TM1IsError(hSandbox) || hSandbox == IntPtr.Zero)
                {
                    throw new Exception("Unable to find sandbox [" + sSandboxName + "] - " + TM1ValErrorString(hSandbox));
                }
            }
            catch (Exception ex)
            {
                // An error raised above is wrapped twice: the outer text begins with 'Error
                // occured while trying to locate sandbox' and contains the inner 'Unable to find'
                // text.
                throw new Exception("Error occured while trying to locate sandbox [" + sSandboxName + "] - " + ex.Message, ex.InnerException);
            }
            return hSandbox;
        }


        /// <summary>
        /// Every get and set goes to the server through TM1SandboxGetActive and
        /// TM1SandboxSetActive, and nothing is cached. The property shares their API version check,
        /// the empty-string result for an error handle, and the '[Base]' handling on set.
        /// </summary>
        public String ActiveSandbox {
            get{ return TM1SandboxGetActive();}
            set{ TM1SandboxSetActive(value);}
        }

        /********************************************************************
        /********************************************************************
        /Server Functions 
        * 
        ********************************************************************/
        private void TM1SystemAdminHostSet(String sAdminHost)
        {
            try
            {
                // The admin host is set on hConnectUser as plain managed text, with no TM1 value
                // conversion.
                _dllTM1SystemAdminHostSetUTF8(hConnectUser, sAdminHost);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to set the admin host.   [" + ex.Message + "]", ex.InnerException);
            }
        }
        /// <summary>
        /// Like the admin host setter, this passes the path as plain text on hConnectUser. A native
        /// exception is rethrown with a message naming the step.
        /// </summary>
        private void TM1SystemSetAdminSSLCertAuthority(string sCertFile)
        {
            try
            {
                _dllTM1SystemSetAdminSSLCertAuthority(hConnectUser, sCertFile);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to set the SLL Authority.   [" + ex.Message + "]", ex.InnerException);
            }
        }
        private void TM1SystemSetAdminSSLCertID(string sCertID)
        {
            try
            {
                _dllTM1SystemSetAdminSSLCertID(hConnectUser, sCertID);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to set the SLL CertID.   [" + ex.Message + "]", ex.InnerException);
            }
        }
        /// <summary>
        /// Returns the count reported for hConnectUser. A native exception is rethrown; it is never
        /// turned into the default 0.
        /// </summary>
        private int TM1SystemServerNof()
        {
            int iRes = 0;
            try
            {
                iRes = _dllTM1SystemServerNof(hConnectUser);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the number of servers.   [" + ex.Message + "]", ex.InnerException);
            }
            return iRes;
        }

        /// <summary>
        /// Fetches the version integer from the TM1 system
        /// </summary>
        /// <returns></returns>
        protected int TM1SystemServerVersionGet()
        {
            // The call takes no handle, so it does not depend on hServer or any pool.
            int iServerVersion = 0;

            try
            {
                iServerVersion = _dllTM1SystemVersionGet(); 
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the version number.   [" + ex.Message + "]", ex.InnerException);
            }

            return iServerVersion;
        }

        /// <summary>
        /// Returns, by name, the handle of a server known to hConnectUser. The connect methods use
        /// it to recover hServer when the server reports that the client is already connected.
        /// </summary>
        private IntPtr TM1SystemServerHandle(string sServerName)
        {
            IntPtr hRes = IntPtr.Zero;
            try
            {
                hRes = _dllTM1SystemServerHandle(hConnectUser, sServerName);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get a server handle.   [" + ex.Message + "]", ex.InnerException);
            }
            return hRes;
        }
        /// <summary>
        /// All three strings are converted to TM1 values first, using the TM1ValString overload
        /// without a pool argument. The connection is then opened on hConnectPool.
        /// </summary>
        private IntPtr TM1SystemServerConnect(string sServerName, string sUserName, string sPassword)
        {
            IntPtr hRes = IntPtr.Zero;
            IntPtr vServerNamePtr = IntPtr.Zero;
            IntPtr vUserNamePtr = IntPtr.Zero;
            IntPtr vPasswordPtr = IntPtr.Zero;
            try
            {
                //3 paramters that are passed to the API must be in TM1API_VALUE memory
                vServerNamePtr = TM1ValString(sServerName);
                vUserNamePtr = TM1ValString(sUserName);
                vPasswordPtr = TM1ValString(sPassword);
                hRes = _dllTM1SystemServerConnect(hConnectPool, vServerNamePtr, vUserNamePtr, vPasswordPtr);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to the server.   [" + ex.Message + "]", ex.InnerException);
            }
            return hRes;
        }
        /// <summary>
        /// Unlike the user-and-password helper, this one creates the server name value and opens
        /// the connection in the pool passed in; ConnectIntegrated passes hConnectPool.
        /// </summary>
        private IntPtr TM1SystemServerConnectIntegratedLogin(IntPtr hPool, string sServerName)
        {
            IntPtr hRes = IntPtr.Zero;
            IntPtr vServerNamePtr = IntPtr.Zero;
            try
            {
                vServerNamePtr = TM1ValString(hPool, sServerName);
                hRes = _dllTM1SystemServerConnectIntegratedLogin(hPool, vServerNamePtr);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to the server using integrated login.   [" + ex.Message + "]", ex.InnerException);
            }
            return hRes;
        }
        /// <summary>
        /// The five arguments are converted into values in hPool before the try, so a failed
        /// conversion is not rewrapped by the catch below.
        /// </summary>
        private IntPtr TM1ConnectionCreateEx(IntPtr hPool, IntPtr hServer, string sMasterServerName,
        string sUsername, string sPassword, string sNamespace, bool bUseIntegratedSecurity)
        {
            IntPtr hResult;

            //Convert the params into TM1 vValues
            IntPtr vMasterServerNamePtr = TM1ValString(hPool, sMasterServerName);
            IntPtr vUserNamePtr = TM1ValString(hPool, sUsername);
            IntPtr vPasswordPtr = TM1ValString(hPool, sPassword);
            IntPtr vNamespacePtr = TM1ValString(hPool, sNamespace);
            IntPtr vUseIntegratedSecurityPtr = TM1ValBool(hPool, bUseIntegratedSecurity);

            try
            {
                //Create the connect object
                hResult = _dllTM1ConnectionCreateEx(hPool, hServer, vMasterServerNamePtr, vUserNamePtr, vPasswordPtr, vNamespacePtr,
                vUseIntegratedSecurityPtr);

                return hResult;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to the server using integrated login.   [" + ex.Message + "]", ex.InnerException);
            }
        }

        /// <summary>
        /// Returns false without calling the native check when either handle is zero. Otherwise the
        /// result is the server's bool answer.
        /// </summary>
        private bool TM1ConnectionCheck(IntPtr hPool, IntPtr hConnection)
        {
            bool bResult = false;
            IntPtr resultPtr = IntPtr.Zero;
            try
            {
                if (hPool != IntPtr.Zero && hConnection != IntPtr.Zero)
                {
                    resultPtr = _dllTM1ConnectionCheck(hPool, hConnection);
                    bResult = TM1ValBoolGet(resultPtr);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Unable to check connection to the server", ex);
            }

            return bResult;
        }
        /// <summary>
        /// Returns false without calling the native disconnect when either handle is zero.
        /// </summary>
        private bool TM1SystemServerDisconnect(IntPtr hPool, IntPtr hServer)
        {
            bool bResult = false;
            IntPtr resultPtr = IntPtr.Zero;
            try
            {
                if (hPool != IntPtr.Zero && hServer != IntPtr.Zero)
                {
                    resultPtr = _dllTM1SystemServerDisconnect(hPool, hServer);
                    // This assignment clears only the parameter, which hides the field of the same
                    // name, so the class field keeps its value.
                    hServer = IntPtr.Zero;
                    bResult = TM1ValBoolGet(resultPtr);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Unable to disconnect from the server.   [" + ex.Message + "]", ex.InnerException);
            }

            return bResult;
        }

        /// <summary>
        /// SSL connection for TM1 ODatanNET
        /// </summary>
        /// <param name="CAMNamespace"></param>
        /// <param name="serverName"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="AdminHost"></param>
        /// <param name="CertFile"></param>
        /// <param name="CertID"></param>
        /// <param name="reInitialize"></param>
        /// <param name="CAMDispatchUri"></param>
        /// <returns></returns>
        public void TM1SystemServerConnectWithCAMNamespace(string CAMNamespace, string serverName, string userName, string password, string AdminHost,
            string CertFile, string CertID, bool reInitialize = false, string CAMDispatchUri = "")
        {
            // Packs the separate arguments into a connection object with AuthType 'CAMNamespace'
            // and hands it to the overload below. That overload does the actual work on both the
            // OData and the native path.
            RenneNia.TM1Connection connection = new RenneNia.TM1Connection();
            connection.AuthType = "CAMNamespace";
            connection.AdminHost = AdminHost;
            connection.TM1Server = serverName;
            connection.CertFile = CertFile;
            connection.CertID = CertID;
            connection.UserName = userName;
            connection.Password = password;
            connection.CamNamespace = CAMNamespace;
            connection.CamUri = CAMDispatchUri;

            TM1SystemServerConnectWithCAMNamespace(connection, reInitialize);
        }

        public void TM1SystemServerConnectWithCAMNamespace(RenneNia.TM1Connection connection, bool reInitialize = false)
        {
            // With OData, the connection object is only handed to _oDataNet; reInitialize and the
            // native setup are skipped.
            if (_use_OData)
            {
                _oDataNet.SetConnection(connection);
                return;
            }


            // Variable declarations
            IntPtr vServerNamePtr;
            IntPtr vServerloginArray;
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr[] camlogin;
            try
            {
                // Connection if TM1API has not been initialized or reinitialization is specified
                if (hServer == IntPtr.Zero || reInitialize)
                {
                    // Initialization with the admin host and certificate settings runs when no
                    // server handle exists yet or when reInitialize is set. Reinitializing with a
                    // live hServer does not reconnect, because the connect step below runs only
                    // for a zero handle.
                    SystemInitialize(connection.AdminHost, connection.CertFile, connection.CertID);
                }

                // Connection to the server is not made
                if (hServer == IntPtr.Zero)
                {
                    hWorkPool = TM1ValPoolCreate();

                    // Arguments have to converted to TM1_VALUEs before being passed to the C# library
                    camlogin = new IntPtr[3];
                    // The login array holds the namespace, the user name and the password in that
                    // order, each as a TM1 string value. Only the array itself is built in the
                    // work pool.
                    camlogin[0] = TM1ValString(connection.CamNamespace);
                    camlogin[1] = TM1ValString(connection.UserName);
                    camlogin[2] = TM1ValString(connection.Password);

                    // Pass the arguments to the connection method
                    vServerloginArray = TM1ValArray(hWorkPool, camlogin);
                    vServerNamePtr = TM1ValString(connection.TM1Server);
                    // The result goes straight into the hServer field, so every other method sees
                    // the new handle from here on, even when it turns out to be an error value.
                    hServer = _dllTM1SystemServerConnectWithCAMNamespace(hConnectPool, vServerNamePtr, vServerloginArray);

                    if (hServer == IntPtr.Zero)
                    {
                        throw new Exception("Unable to obtain server handle");
                    }
                }
                // Server connection handle does not indicate success
                if (TM1IsError(hServer))
                {
                    // An error handle is cleared and thrown unless its code says the client is
                    // already connected. In that case the existing session is reused by looking up
                    // the server by name. The same test also applies to an hServer left over from
                    // an earlier call.
                    if (TM1ValErrorCode(hServer) != TM1ErrorSystemServerClientAlreadyConnected())
                    {
                        string tm1error = TM1ValErrorString(hServer);
                        hServer = IntPtr.Zero;
                        throw new Exception(tm1error);
                    }
                    else
                    {
                        WriteLog(LogLevel.DEBUG, AppSection.ENTERPRISE_VENDOR, "CAM namespace login already connected. Reusing the server connection...");
                        hServer = TM1SystemServerHandle(connection.TM1Server);
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                // Every failure, including the cleared error case above, is rethrown with the
                // namespace name. The finally block then destroys the work pool, which is still
                // zero when no new connection was made.
                throw new Exception("Unable to connect to the server using CAM namespace [" + connection.CamNamespace + "]. [" + ex.Message + "]", ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// SLL connection for TM1 OdataNET
        /// </summary>
        /// <param name="passport"></param>
        /// <param name="serverName"></param>
        /// <param name="AdminHost"></param>
        /// <param name="CertFile"></param>
        /// <param name="CertID"></param>
        /// <param name="reInitialize"></param>
        /// <returns></returns>
        public void TM1SystemServerConnectWithCAMPassport(string passport, string serverName, string AdminHost, string CertFile, string CertID, bool reInitialize = false)
        {
            // Same packing as the namespace form, but with AuthType 'CAMPassport' and the passport
            // as the only credential.
            RenneNia.TM1Connection connection = new RenneNia.TM1Connection();
            connection.AuthType = "CAMPassport";
            connection.AdminHost = AdminHost;
            connection.TM1Server = serverName;
            connection.CertFile = CertFile;
            connection.CertID = CertID;
            connection.CamPassport = passport;

            TM1SystemServerConnectWithCAMPassport(connection, reInitialize);
        }

        /// <summary>
        /// SLL connection for TM1 OdataNET
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="reInitialize"></param>
        /// <returns></returns>
        public void TM1SystemServerConnectWithCAMPassport(RenneNia.TM1Connection connection, bool reInitialize = false)
        {
            if (_use_OData)
            {
                _oDataNet.SetConnection(connection);
                return;
            }

            // Variable declarations
            IntPtr vServerNamePtr;
            IntPtr vServerloginArray;
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr[] camlogin;
            try
            {
                // Connection if TM1API has not been initialized or reinitialization is specified
                if (hServer == IntPtr.Zero || reInitialize)
                {
                    SystemInitialize(connection.AdminHost, connection.CertFile, connection.CertID);
                }
                // Connection to the server is not made
                if (hServer == IntPtr.Zero)
                {
                    hWorkPool = TM1ValPoolCreate();
                    
                    // Arguments have to converted to TM1_VALUEs before being passed to the C# library
                        camlogin = new IntPtr[1];
                        // The passport is the only element of the login array. Otherwise the steps
                        // match the CAM namespace overload, including reuse of an
                        // already-connected session.
                        camlogin[0] = TM1ValString(connection.CamPassport);
                     
                    // Pass the arguments to the connection method
                    vServerloginArray = TM1ValArray(hWorkPool, camlogin);
                    vServerNamePtr = TM1ValString(connection.TM1Server);
                    hServer = _dllTM1SystemServerConnectWithCAMPassport(hConnectPool, vServerNamePtr, vServerloginArray);
                    if (hServer == IntPtr.Zero)
                    {
                        throw new Exception("Unable to obtain server handle");
                    }
                }
                // Server connection handle does not indicate success
                if (TM1IsError(hServer))
                {
                    if (TM1ValErrorCode(hServer) != TM1ErrorSystemServerClientAlreadyConnected())
                    {
                        string tm1error = TM1ValErrorString(hServer);
                        hServer = IntPtr.Zero;
                        throw new Exception(tm1error);
                    }
                    else
                    {
                        WriteLog(LogLevel.DEBUG, AppSection.ENTERPRISE_VENDOR, "CAM passport login already connected. Reusing the server connection...");
                        hServer = TM1SystemServerHandle(connection.TM1Server);
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to the server using CAM passport. [" + ex.Message + "]", ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Connects using the integrated login using the default parameters: 
        /// AdminHost : "localhost", Certificate File : "<installdir>/ssl/applixca.pem", CertificateID : "tm1adminserver",
        /// TM1Server : serverName , reInitialize : false
        /// </summary>
        /// <param name="ServerName"></param>
        protected void ConnectIntegrated(string ServerName)
        {
            // Chains to the two-argument form with 'localhost' as the admin host. That form fills
            // in the default certificate file and ID, with reInitialize false.
            ConnectIntegrated("localhost", ServerName);
        }

        /// <summary>
        /// Connects using integrated login using the activating the TM1 api if specified.
        /// Connects by default with the following: Certificate File : "<installdir>/ssl/applixca.pem", CertificateID : "tm1adminserver",
        /// TM1Server : serverName , reInitialize : false
        /// </summary>
        protected void ConnectIntegrated(string AdminHost, string ServerName)
        {
            // The certificate path and ID passed here are fixed values; a server whose
            // certificates live elsewhere needs the five-argument overload.
            ConnectIntegrated(AdminHost, ServerName, "D:\\Applix\\bin\\ssl\\applixca.pem", "tm1adminserver", false);
        }

        /// <summary>
        /// Connects using Intetrated login using activation of TM1API if specified.
        /// Defaults to the localhost for the admin hosts and re initialize is set to false
        /// </summary>
        public void ConnectIntegrated( string AdminHost, string ServerName, string CertFile, string CertID, bool reInitialize = false)
        {
            // Builds an Integrated connection object without a user name or password; only the
            // server and admin settings are filled.
            RenneNia.TM1Connection connection = new RenneNia.TM1Connection();
           connection.AuthType = "Integrated";
            connection.AdminHost = AdminHost;
            connection.TM1Server = ServerName;
            connection.CertFile = CertFile;
            connection.CertID = CertID;

            ConnectIntegrated(connection, reInitialize);

        }

        /// <summary>
        /// Connects using Intetrated login using activation of TM1API if specified.
        /// </summary>
        public void ConnectIntegrated(RenneNia.TM1Connection connection, bool reInitialize = false)
        {
            // If the connection is via TM1 ODataNET then simply return the connection
            if (_use_OData)
            {
                _oDataNet.SetConnection(connection);
                return;
            }
            // First we have to connect to the admin server which calls TM1ApiInitialise
            if (hServer == IntPtr.Zero || reInitialize)
                SystemInitialize(connection.AdminHost, connection.CertFile, connection.CertID);
            // Connecting to the tm1 server
            if (hServer == IntPtr.Zero)
                hServer = TM1SystemServerConnectIntegratedLogin(hConnectPool, connection.TM1Server);
            // This method has no try block, so the exception below reaches the caller unwrapped,
            // with the certificate file and ID in its text.
            if (TM1IsError(hServer))
            {
                if (TM1ValErrorCode(hServer) != TM1ErrorSystemServerClientAlreadyConnected())
                {
                    string tm1error = TM1ValErrorString(hServer);
                    hServer = IntPtr.Zero;
                    throw new Exception("Unable to connect to server [" + connection.TM1Server + "] with integrated login.   " +
                    "Certificate File [" + connection.CertFile + "]  Certificate ID [" + connection.CertID + "]  Error reason: " + tm1error);
                }
                else
                {
                    // If the Client is already connected using integrated login then no need to connect again
                    // The hServer is not valid in this case and has to be obtained by querying the server using the TM1SystemServerHandle function
                    WriteLog(LogLevel.DEBUG, AppSection.ENTERPRISE_VENDOR, "Integrated login already connected. Reusing the server connection...");
                    hServer = TM1SystemServerHandle(connection.TM1Server);
                }
            }
        }


        /// <summary>
        /// Connects using HTTP Basic Authentication using the default parameters:
        /// AdminHost : "localhost", Certificate File : "<installdir>/ssl/applixca.pem", CertificateID : "tm1adminserver",
        /// TM1Server : serverName , reInitialize : false
        /// </summary>
        protected void ConnectBasic(string AdminHost, string ServerName, string UserName, string Password)
        {
            // Fills in the same fixed certificate file and ID as ConnectIntegrated, with
            // reInitialize false.
            ConnectBasic(AdminHost, ServerName, UserName, Password, "D:\\Applix\\bin\\ssl\\applixca.pem", "tm1adminserver", false);
        }

        /// <summary>
        /// Connects using HTTP Basic Authentication using activation of the TM1 api if specified.
        /// Defaults to the localhost for the admin hosts and re initialize is set to false
        /// </summary>
        public void ConnectBasic(string AdminHost, string ServerName, string UserName, string Password, string CertFile, string CertID, bool reInitialize = false)
        {
            // Packs the arguments into a connection object with AuthType 'Basic' and passes it to
            // the connection-object overload of ConnectBasic.
            RenneNia.TM1Connection connection = new RenneNia.TM1Connection();
            connection.AuthType = "Basic";
            connection.AdminHost = AdminHost;
            connection.TM1Server = ServerName;
            connection.UserName = UserName;
            connection.Password = Password;
            connection.CertFile = CertFile;
            connection.CertID = CertID;

            ConnectBasic(connection, reInitialize);
        }
    }
}

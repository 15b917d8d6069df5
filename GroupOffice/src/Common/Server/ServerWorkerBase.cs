/*
 * Turns the outcome object of a server or SQLite call into a success flag or a stored failure
 * result. Each check dispatches on the exact runtime type. GOException always counts as failure,
 * while SqliteResultTO and any other object, treated as BaseTransObject, succeed only when their
 * code equals GOExCode.SUCCESS. Failures go through SetResult, which records the CommandResultTO
 * delivered on completion and frees a singleton command slot. The auth-aware variant first asks
 * IsUnAuthenticate, which can block while a re-login runs.
 */
using GroupOffice.Common.Sqlite;
using GroupOffice.Login.TransObject;
using GroupOffice.Properties;
using GroupOffice.Util;
using System.Threading;

namespace GroupOffice.Common.Server
{
    public abstract class ServerWorkerBase : WorkerBase
    {
        protected bool SuccessCheckProc(object _object)
        {
            bool result = false;

            // Any type that is neither GOException nor SqliteResultTO is cast to BaseTransObject,
            // so it must derive from it or the cast throws.
            if (_object.GetType() == typeof(GOException))
            {
                SetResult(MakeResult(((GOException)_object).GoCode, ((GOException)_object).GoMessage, _object));

            }
            else if (_object.GetType() == typeof(SqliteResultTO))
            {
                if (((SqliteResultTO)_object).code.Equals(GOExCode.SUCCESS))
                {
                    result = true;
                }
                else
                {
                    SetResult(MakeResult(((SqliteResultTO)_object).code, ((SqliteResultTO)_object).message, _object));
                }
            }
            else
            {
                if (((BaseTransObject)_object).code.Equals(GOExCode.SUCCESS))
                {
                    result = true;
                }
                else
                {
                    // Only this branch passes name, so server results keep their error name while
                    // the other two branches leave name null.
                    SetResult(MakeResult(((BaseTransObject)_object).code, ((BaseTransObject)_object).message, ((BaseTransObject)_object).name, _object));
                }
            }
            
            return result;


        }

        /// <summary>
        /// Runs the same checks as SuccessCheckProc but returns nothing: success leaves the stored
        /// result untouched, and only a failure is recorded.
        /// </summary>
        protected void ErrorCheckProc(object _object)
        {
            if (_object.GetType() == typeof(GOException))
            {
                SetResult(MakeResult(((GOException)_object).GoCode, ((GOException)_object).GoMessage, _object));
                return;
            }else if (_object.GetType() == typeof(SqliteResultTO))
            {
                if (!((SqliteResultTO)_object).code.Equals(GOExCode.SUCCESS))
                {
                    SetResult(MakeResult(((SqliteResultTO)_object).code, ((SqliteResultTO)_object).message, _object));
                    return;
                }

            }
            else
            {

                if (!((BaseTransObject)_object).code.Equals(GOExCode.SUCCESS))
                {
                    SetResult(MakeResult(((BaseTransObject)_object).code, ((BaseTransObject)_object).message,((BaseTransObject)_object).name, _object));
                    return;
                }
            }
            
        }

        public SuccessCheckType SuccessCheckProcWithAuth(object _object)
        {

            SuccessCheckType result = SuccessCheckType.FAIL;

            if (_object.GetType() == typeof(GOException))
            {
                SetResult(MakeResult(((GOException)_object).GoCode, ((GOException)_object).GoMessage, _object));

            }
            else if(_object.GetType() == typeof(SqliteResultTO))
            {
                if(((SqliteResultTO)_object).code.Equals(GOExCode.SUCCESS))
                {
                    result = SuccessCheckType.SUCCESS; 
                }
                else
                {
                    SetResult(MakeResult(((SqliteResultTO)_object).code, ((SqliteResultTO)_object).message, _object));
                }

            }
            else
            {

                if (((BaseTransObject)_object).code.Equals(GOExCode.SUCCESS))
                {
                    result = SuccessCheckType.SUCCESS;
                }
                else if(IsUnAuthenticate((BaseTransObject)_object))
                {
                    result = SuccessCheckType.RETRY;
                }
                else
                {
                    SetResult(MakeResult(((BaseTransObject)_object).code, ((BaseTransObject)_object).message, ((BaseTransObject)_object).name, _object));
                }
            }
            
            return result;
        }


        /// <summary>
        /// Returns true only after a successful re-login. On a failed re-login it copies the login
        /// failure's code, name and message into bto, so the caller's stored result reports why the
        /// re-login failed.
        /// </summary>
        protected bool IsUnAuthenticate(BaseTransObject bto)
        {
            //인증이 만료되었으면 로그인 후 다시 시도했다. 
            if (bto.code != null && bto.code.Equals(GOExCode.ERR_S_UNAUTHORIZED) && bto.name != null && bto.name.Equals(GOExCode.EXP_NAME_UNAUTHENTICATED))
            {
                Logger.writeInfo("ServerWorkerBase/IsUnAuthenticate true is code=" + bto.code + ", name=" + bto.name);

                // ReLoginCommand reports through a callback, and the event turns it into a
                // blocking call: the current thread waits in WaitOne until the callback stores the
                // LoginTO and signals.
                AutoResetEvent waitHandle = new AutoResetEvent(false);
                LoginTO rlto = null;
                ReLoginTask.GetInstance().ReLoginCommand((lto) =>
                {
                    rlto = lto;
                    waitHandle.Set();
                });

                waitHandle.WaitOne();
                        if (rlto.code.Equals(GOExCode.SUCCESS))
                        {
                            return true;
                        }
                        else
                        {
                            bto.code = rlto.code;
                            bto.name = rlto.name;
                            bto.message = rlto.message;


                        }

            }
            else if (bto.code != null && bto.code.Equals(GOExCode.ERR_S_FORBIDDEN))
            {
                // A forbidden code gets the localized message and forbidden name, but the method
                // still returns false, so the caller stores it as an ordinary failure.
                bto.message=Resources.MSG_FORBIDDEN;
                bto.name = GOExCode.EXP_NAME_FORBIDDEN;
            }

            return false;
            
        }

    }
}

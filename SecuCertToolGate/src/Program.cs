/*
 * Creates a COM certificate toolkit object from a fixed class ID, opens its certificate dialog,
 * reads the serial and subject DN of the signing certificate and prints them as one JSON line.
 * Each failure prints a line starting with "exception:" and ends the program without printing
 * JSON.
 */
using System;
using System.Runtime.InteropServices; // for COM OBJECT


namespace SecuCertToolGate
{
    class Program
    {
        /// <summary>
        /// 
        /// get sn, dn
        /// 
        /// {”sn”:"1223",”dn”:”C=KR, O=..., OU=..."}
        /// </summary>
        static void Main(string[] args)
        {
            string SERIAL = string.Empty;
            string DN = string.Empty;

            SIGNGATETOOLKITLib.ISecuTool objsecuTool;
            SIGNGATETOOLKITLib.secuCert objsecuCert;
            SIGNGATETOOLKITLib.CertData encCert;

            // -----  COM 객체 생성
            System.Type objClassType;

            try
            {

                // ---------------------------
                objClassType = System.Type.GetTypeFromCLSID(new Guid("B789767A-4553-4F78-BA2F-D025C0E646B4"));

                objsecuTool = (SIGNGATETOOLKITLib.SecuTool)Activator.CreateInstance(objClassType);
                
                // ---------------------------
                objsecuCert = objsecuTool.CertDialog2();
            
            }
            catch (Exception e1)
            {

                // Any failure in creating the object or opening the dialog lands here and is
                // reported the same way.
                Console.WriteLine("exception:" + "NOT INSTALL SECUTOOL");
                Console.WriteLine(e1.Message);
                return;
            }



            try
            {
                // 서명용 공인인증서 가져오기
                encCert = objsecuCert.GetCert2(SIGNGATETOOLKITLib.CertFormat.SGCF_SIGN);

                // The null check is needed because the later reads of Serial and UserDN would
                // otherwise throw and print the GetCert2 message instead.
                if (encCert == null)
                {
                  
                    Console.WriteLine("exception:encCert null ");
                    return;
                }

                SERIAL = encCert.Serial;
                DN = encCert.UserDN;


            }
            catch (Exception)
            {
                Console.WriteLine("exception:" + "GetCert2 Fail");
                return;
            }
           

            objsecuCert = null;
            objsecuTool = null;
            encCert = null;

            // Backslashes are escaped before quotes so the backslashes added for quotes are not
            // doubled; for example, O="A" prints as O=\"A\".
            Console.WriteLine("{\"sn\":\""+ SERIAL + "\", \"dn\":\"" + DN.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}");
        }
    }
}

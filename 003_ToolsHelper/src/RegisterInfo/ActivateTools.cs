/*
 * Checks the signature of the activation library and the registration state of the product.
 * VerifyRegisterDllSigner looks for JadActivate.dll in the application base directory and passes
 * it, with a fixed signer name, to CommonTools.GetNameOfSigner. VerifyIsRegister asks the
 * ActivateManager instance to verify registration with a fixed key pair. MatchRegisterKeyChar
 * chooses a key pair from the product name.
 */
using System;
using System.IO;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using ToolsHelper;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using ToolsHelper.SysLog;

namespace ToolsHelper.RegisterInfo
{
   public static class ActivateTools
    {
       public static string GetStartupPath()
       {
           string str = "";
           try
           {
               // If reading the base directory fails, the error is logged and an empty string is
               // returned, which VerifyRegisterDllSigner treats as a failure.
               str = AppDomain.CurrentDomain.BaseDirectory;
           }
           catch (Exception) { LogMessager.WriteInfo("AppDomain.CurrentDomain.BaseDirectory Error!"); }

           return str;
       }

       public static bool VerifyRegisterDllSigner()
       {
           bool isvalid = false;
           String ObjectValue = "calriVio Co., Ltd";
           string startname = GetStartupPath();
           if (string.IsNullOrEmpty(startname))
           {
               return isvalid;
           }
           string pathBin = @"JadActivate.dll";
           string fileName = Path.Combine(startname, pathBin);

           // A missing DLL returns false without checking any signature.
           if (File.Exists(fileName))
           {  
               isvalid = CommonTools.GetNameOfSigner(fileName, ObjectValue);
           }
           return isvalid;
       }

       #region //注册验证
       /// <summary>
       /// 根据产品名给键字符赋值
       /// </summary>
       /// <param name="key"></param>
       /// <param name="key2"></param>
       public static void MatchRegisterKeyChar(ref char key, ref char key2)
       {  
           string softName = SoftwareInfo.ProgramAppName;
           if (string.IsNullOrEmpty(softName))
           {
               LogMessager.WriteInfo("Product Name Is Null. Skip Get Key Array.");
               return;
           }
           softName = softName.ToLower();
           // The name was lower-cased above, so "AnyTrans" gives 'A' and 'T'. A name that matches
           // no case leaves both ref arguments as the caller passed them.
           switch (softName)
           {
               case("anytrans"):
                   key = 'A'; key2 = 'T';
                   break;
               case("phonetrans"):
                   key = 'P'; key2 = 'E';
                   break;
               case("podtrans"):
                   key = 'P'; key2 = 'O';
                   break;
               case("apptrans"):
                   key = 'B'; key2 = 'T';
                   break;
           }
       }
       
       public static bool VerifyIsRegister()
       {
           #region //注册验证
        
           bool isregister = false;
           char a = 'M', b = 'T';

           ActivateManager objactivite = ActivateManager.CreateInstence();
           // Passes the fixed pair 'M' and 'T'; MatchRegisterKeyChar is not called on this path.
           isregister = objactivite.VerifySoftwareRegister(a , b);//before check version
           return isregister;
           #endregion
       }
       #endregion
    }
}

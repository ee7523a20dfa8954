/*
 * Helpers for test runs that check an application's published update file and report the problems
 * they collect. ReportUpdateXmlProblems downloads the update XML and compares its
 * LatestApplicationVersion with the given version. It records each kind of failure once, in a
 * dictionary owned by the caller and keyed by a fixed message. ReportPadProblems takes that
 * dictionary, prints a marked summary line and a description block to the console, and writes the
 * description to problems.txt in the current directory. With an empty dictionary it prints a
 * single success line instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.IO;
using AlbeLix.Internet;
using System.Net.NetworkInformation;

namespace AlbeLix.Tests
{
  public  class UnitTestHelperBase
    {

      public static void ReportUpdateXmlProblems(ref Dictionary<string, string> Problems, float AppVersion, string updateUrl)
      {
          // A version of exactly 0 or an empty URL is treated as a setup error and throws instead
          // of being reported.
          if (AppVersion == 0 || string.IsNullOrEmpty(updateUrl))throw new ApplicationException("Please make sure that the parameters 'AppVersion' and 'updateUrl' are properly configured");
          string result = InternetTools.DownloadURL(updateUrl);
          // Leading whitespace is ignored, but the body must start with an XML declaration; a
          // document without "<?xml" counts as missing.
          if (string.IsNullOrEmpty(result) || !result.TrimStart().StartsWith("<?xml"))
          {
              // Each key is added at most once, so calling again with the same dictionary does not
              // make Add throw on a duplicate key.
              if (!Problems.ContainsKey("No UpdateInfo.xml found"))
              {
                  Problems.Add("No UpdateInfo.xml found", "Make sure you have an UpdateInfo.xml under " + updateUrl + " or that your UnitTest looks for the right place.");
                  return;
              }
          }
          else
          {
              try
              {
                  System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                  // With no resolver, external DTDs and entities referenced by the downloaded text
                  // are not fetched.
                  doc.XmlResolver = null;
                  doc.LoadXml(result);
                  System.Xml.XmlNodeList list = doc.GetElementsByTagName("LatestApplicationVersion");
                  if (list.Count < 1)
                  {
                      if (!Problems.ContainsKey("No tag 'LatestApplicationVersion' found"))
                      {
                          Problems.Add("No tag 'LatestApplicationVersion' found", "Make sure your UpdateInfo.xml file under " + updateUrl + " has an Element 'LatestApplicationVersion' where the official version number" + AppVersion.ToString() + " is set");
                      }

                  }
                  else
                  {
                      // The en-US number format fixes '.' as the decimal separator, so "2.1" reads
                      // as 2.1 whatever the machine's culture. Only the first matching element is
                      // checked. The comparison is exact float equality, and "2.10" still equals
                      // 2.1 because both parse to the same float.
                      float latestVersion = float.Parse(list[0].InnerText, new System.Globalization.CultureInfo("en-US").NumberFormat);
                      if (latestVersion != AppVersion)
                      {
                          if (!Problems.ContainsKey("UpdateInfo.xml Version wrong"))
                          {
                              Problems.Add("UpdateInfo.xml Version wrong", "Your application has another version than noted in " + updateUrl);
                          }
                      }
                  }
              }
              catch(Exception)
              {
                  // Malformed XML, or a version text that is not a number, ends up here.
                  if (!Problems.ContainsKey("Exception while reading UpdateInfo.xml"))
                  {
                      Problems.Add("Exception while reading UpdateInfo.xml", "Make sure you have a valid UpdateInfo.xml under " + updateUrl + " or that your UnitTest works correctly.");
                  }
              }
          }
      }

      public static void ReportPadProblems(string AppVersion, string AppYear, Dictionary<string, string> Problems)
      {
          // Problems ausgeben
          if (Problems.Count > 0)
          {
              StringBuilder sb = new StringBuilder();
              sb.AppendLine();
              sb.Append("###<span style='font-size:xx-small;color:red;'><a href='");
              // create link to file
              string dir = System.IO.Directory.GetCurrentDirectory();
              int indexOf = -1;
              // Example: a current directory "C:\ci\workspace\App\bin" becomes "workspace\App\bin"
              // after the cut and the trim, then "ws\App\bin", so the link is
              // "ws/App/bin/problems.txt". Every occurrence of "workspace" is replaced. Any other
              // directory gives an absolute "...\problems.txt" link.
              if (dir.Contains(@"\workspace\"))// im ci versuche 'file://' link
              {
                  indexOf = dir.IndexOf(@"\workspace\");
              }
              if (indexOf >= 0)
              {
                  dir = dir.Substring(indexOf);
                  dir = dir.TrimStart('\\');
                  dir = dir.Replace("workspace", "ws");

                  sb.Append(dir.Replace(@"\", "/"));
                  sb.Append("/problems.txt'>Problems</a><br />");

              }
              else
              {
                  sb.Append(dir);
                  sb.Append(@"\problems.txt'>Problems</a><br />");
              }
              sb.Append("V" + AppVersion + " (" + AppYear + ") ");
              // Only the keys go on the marked line, each followed by ';'; the values appear only
              // in the description block.
              foreach (string key in Problems.Keys) { sb.Append(key); sb.Append(';'); }
              sb.AppendLine("</span>###");


              StringBuilder sbDescr = new StringBuilder();
              sbDescr.AppendLine("Description:");
              foreach (KeyValuePair<string, string> kv in Problems)
              {
                  sbDescr.Append(kv.Key);
                  sbDescr.Append(": ");
                  sbDescr.AppendLine(kv.Value);
              }
              string text = sbDescr.ToString();
              // write problems.txt file
              try
              {
                  // Each file step swallows its own exception, so the console output below is
                  // written even when problems.txt cannot be.
                  System.IO.File.Delete("problems.txt");
              }
              catch (Exception) { }// keine Zugriffsrechte
              try
              {
                  using (System.IO.StreamWriter file = System.IO.File.CreateText("problems.txt"))
                  {
                      file.Write(text);
                      file.Flush();
                  }
              }
              catch (Exception) { }// keine Zugriffsrechte
              // write into testresult
              Console.WriteLine(sb.ToString());
              Console.WriteLine(text);

          }
          else
          {
              // With no problems, a single green line is printed and problems.txt is neither
              // deleted nor written.
              Console.WriteLine("###<span style='font-size:xx-small;color:green;'>No problems V" + AppVersion + " - " + AppYear + "</span>###");
          }
      }
     
    }

}

/*
 * Exposes HTTP GET routes that launch Selenium grid processes through java.exe: one starts a hub,
 * and another starts a node for a given browser that may register with a hub. Each launch route
 * first checks its path segments with the two helpers below, returning BadRequest on failure. It
 * then builds a command line by string concatenation and starts the process without waiting for
 * it. The root route only answers OK.
 */
using Microsoft.CSharp.RuntimeBinder;
using Nancy;
using System;
using System.Diagnostics;

namespace RalmeNex.GridManager
{
    public class GridManager : NancyModule
    {
        public GridManager()
        {
            Get("/", _ => HttpStatusCode.OK);
            Get("/Hub/Start/{seleniumversion}", parameters =>
            {
                // The version is spliced into the jar file name, so it must not hold whitespace,
                // quotes or path separators. A null value passes both checks.
                if (!IsSafeArgument((string)parameters.seleniumversion, false)
                    || !IsFileNamePart((string)parameters.seleniumversion))
                    return HttpStatusCode.BadRequest;

                Process p = new Process();
                p.StartInfo.FileName = "c:\\Program Files\\Java\\jre1.8.0_191\\bin\\java.exe";
                p.StartInfo.Arguments = "-jar E:\\Selenium\\selenium-server-standalone-" + parameters.seleniumversion + ".jar -role hub";
                Console.WriteLine(p.StartInfo.FileName + " " + p.StartInfo.Arguments);
                // The process is neither awaited nor tracked, so OK means only that it was
                // launched.
                p.Start();

                return HttpStatusCode.OK;
            });

            Get("/Node/Start/{seleniumversion}/{huburl}/{drivertype}/{driver}/{browsername}/{browserversion}", parameters =>
            {
                try
                {
                    Process p = new Process();
                    p.StartInfo.FileName = "c:\\Program Files\\Java\\jre1.8.0_191\\bin\\java.exe";

                    // Stays empty for any drivertype other than the two switch cases, or an ie
                    // driver matching none of the four prefixes. The property then reads
                    // "-Dwebdriver.x.driver=" with no path.
                    string driverLocation = string.Empty;

                    string drivertype = parameters.drivertype;
                    string driver = parameters.driver;
                    string huburl = parameters.huburl;

                    // Browser name and version may hold spaces because they sit inside the quoted
                    // -browser value below. The other segments are unquoted, so whitespace would
                    // split them into extra arguments.
                    if (!IsSafeArgument(drivertype, false) || !IsSafeArgument(driver, false) || !IsSafeArgument(huburl, false)
                        || !IsSafeArgument((string)parameters.seleniumversion, false)
                        || !IsSafeArgument((string)parameters.browsername, true)
                        || !IsSafeArgument((string)parameters.browserversion, true)
                        || !IsFileNamePart(driver) || !IsFileNamePart(drivertype)
                        || !IsFileNamePart((string)parameters.seleniumversion))
                        return HttpStatusCode.BadRequest;

                    switch (drivertype)
                    {
                        case "edge":
                            driverLocation = "E:\\Selenium\\" + driver;
                            break;
                        case "ie":
                            if (driver.StartsWith("MB_IE11"))
                            {
                                // Unlike the other branches, this ignores the driver name beyond
                                // its prefix and uses a fixed executable.
                                driverLocation = "E:\\IE11\\IEDriverServer86.exe";
                            }
                            else if (driver.StartsWith("MB_IE10"))
                            {
                                driverLocation = "E:\\IE10\\" + driver;

                            }
                            else if (driver.StartsWith("MB_IE9"))
                            {
                                driverLocation = "E:\\IE9\\" + driver;
                            }
                            else if (driver.StartsWith("MB_IE8"))
                            {
                                driverLocation = "E:\\IE8\\" + driver;
                            }
                            break;
                    }

                    // For example, seleniumversion 3.141.59, drivertype edge, driver x.exe and
                    // huburl none give "-Dwebdriver.edge.driver=E:\Selenium\x.exe -jar
                    // E:\Selenium\selenium-server-standalone-3.141.59.jar -role node -browser ..."
                    // with no -hub part.
                    p.StartInfo.Arguments = "-Dwebdriver." + parameters.drivertype + ".driver=" + driverLocation + " -jar E:\\Selenium\\selenium-server-standalone-" + parameters.seleniumversion +
                    ".jar -role node -browser \"browserName=" + parameters.browsername +
                    ",version=" + parameters.browserversion + "\"" + (huburl.Equals("none") ? "" : " -hub http://" + huburl + "/grid/register");

                    Console.WriteLine(p.StartInfo.FileName + " " + p.StartInfo.Arguments);
                    p.Start();
                }
                catch (Exception ex)
                {
                    // Any failure, including a failed process start, is returned as the exception
                    // text rather than an error status.
                    return ex.ToString();
                }

                return HttpStatusCode.OK;
            });
        }

        private static bool IsFileNamePart(string value)
        {
            // Null passes. Only slashes, backslashes or ".." fail.
            if (value == null)
                return true;

            return value.IndexOf('/') < 0 && value.IndexOf('\\') < 0 && !value.Contains("..");
        }

        private static bool IsSafeArgument(string value, bool allowSpaces)
        {
            if (value == null)
                return true;

            foreach (char c in value)
            {
                // A double quote would close the quoted browser value, and a backslash could
                // escape a quote when Windows splits the arguments.
                if (c == '"' || c == '\\' || (!allowSpaces && char.IsWhiteSpace(c)))
                    return false;
            }

            return true;
        }
    }
}

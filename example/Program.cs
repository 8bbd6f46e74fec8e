// What a host does with the library: dotnet run --project example -- [company] [time service url]
using System;
using ObtaVio.Licensing;
using ObtaVio.Licensing.Utils;

// The first command-line argument, when given, picks the company whose licences are loaded;
// otherwise the CompanyNames default is used.
var manager = new LicenseManager(args.Length > 0 ? args[0] : CompanyNames.ObtaVio);
// The handler must be attached before RequireAttribute and VerifyProducts run, or the failures
// those calls raise are never printed.
manager.VerificationFailed += (sender, reason) => Console.WriteLine($"VerificationFailed: {reason}");

Console.WriteLine($"Licenses: {manager.Licenses.Count}, IsValidLicense: {manager.IsValidLicense}");
Console.WriteLine($"HasAttribute(Shutter): {manager.HasAttribute(Attributes.Shutter)}");
manager.RequireAttribute(Attributes.Shutter);
manager.VerifyProducts();
Console.WriteLine($"IsValidLicense: {manager.IsValidLicense}, VerificationMessage: {manager.VerificationMessage}");

// A second argument turns on the time check against that URL, and a TimeCheckException is printed
// instead of ending the run.
if (args.Length > 1)
{
    try
    {
        Console.WriteLine($"IsTimeValid: {new TimeChecker { TimeServerUrl = args[1] }.IsTimeValid()}");
    }
    catch (TimeCheckException e)
    {
        Console.WriteLine(e.Message);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Skills;
using Torritix.Remediation.Skills.Utilities;

// Does the remediation client's part: builds the container, injects the settings, resolves the
// skill and runs each script named on the command line.
// Usage: dotnet run --project example -- <folder> <script.ps1>...
string folder = args[0];

using var container = SkillsContainer.GetContainer();
using var nested = container.GetNestedContainer();
nested.Inject(new SkillSettings { log = new ConsoleLog(), PowerShellFolderPath = folder });
var skill = nested.GetInstance<ISkill>();
var fileUtility = new FileUtility();

for (int i = 1; i < args.Length; i++)
{
    string name = args[i];
    if (File.Exists(name))
    {
        byte[] bytes = File.ReadAllBytes(name);
        name = Path.GetFileNameWithoutExtension(name);
        fileUtility.WriteAllBytes(fileUtility.GenerateFilename(folder, name, "ps1"), bytes);
    }

    skill.Input = new Dictionary<string, object> { { "Script", name } };
    await skill.ExecuteAsync(CancellationToken.None);

    Console.WriteLine($"Script: {name}");
    Console.WriteLine($"Status: {skill.Status}");
    foreach (var entry in skill.Output)
    {
        Console.WriteLine($"{entry.Key}: {entry.Value}");
    }
}

class ConsoleLog : ILog
{
    public void Info(string message) => Console.WriteLine($"INFO  {message}");
    public void Error(string message) => Console.WriteLine($"ERROR {message}");
    public void Verbose(string message) => Console.WriteLine($"VERB  {message}");
}

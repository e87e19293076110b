/*
 * With COMPILE, it compiles the one script's .vb or .cs source. With COMPILEALL or RECOMPILEALL,
 * it walks a namespace folder for sources of one language and compiles the stale ones, or all of
 * them for RECOMPILEALL. Every compile emits to memory and writes the DLL into the datastore's bin
 * folder. References are resolved once per instance and reused for every later compile. The first
 * failing script stops the run with ScriptCompileException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.VisualBasic;

using Privaro.Test.Ft.Util;

namespace Privaro.Test.Ft.Script.Impl {

	/// <summary>
	/// Compiles a script, or the scripts of a namespace (the whole datastore when it is empty)
	/// with Roslyn, against the framework's assemblies and the references given.
	/// </summary>
	public class ScriptCompile : ScriptBase
	{
		public enum CompileAction
		{
			COMPILE, COMPILEALL, RECOMPILEALL
		}

		/// <summary>
		/// Empty means only the framework's assemblies are referenced.
		/// </summary>
		private String references = "";
		/// <summary>
		/// Set only by the three-argument constructor; left empty, the COMPILEALL and RECOMPILEALL
		/// actions fail the language check.
		/// </summary>
		private String language = "";
		private CompileAction action = CompileAction.COMPILE;
		/// <summary>
		/// Null until the first Compile fills it; it then serves every later script of this
		/// instance.
		/// </summary>
		private List<MetadataReference> metadata = null;

		public ScriptCompile(String script)
			: base(script)
		{
		}

		public ScriptCompile(String script, String references)
			: base(script)
		{
			this.references = references;
		}

		public ScriptCompile(String nameSpace, String references, String language)
			: base(nameSpace)
		{
			this.references = references;
			// Lower-cased so "VB" and "Cs" pass the check in Run; a null language throws here.
			this.language = language.ToLower();
		}

		public void SetCompileAction(CompileAction action)
		{
			this.action = action;
		}

		public override void Run()
		{
			String datastore = GetDatastore();
			if (datastore == null)
				throw new ScriptCompileException(Message.Fmt("privaro_ft.no_datastore"));
			if (action == CompileAction.COMPILE)
			{
				// A .vb source wins when both files exist.
				String source = GetScriptFile(datastore, script, ".vb");
				if (!File.Exists(source))
					source = GetScriptFile(datastore, script, ".cs");
				if (!File.Exists(source))
					throw new ScriptCompileException(Message.Fmt("privaro_ft.script_not_found", script, datastore));
				Compile(datastore, script, source);
				return;
			}

			if (!language.Equals("vb") && !language.Equals("cs"))
				throw new ScriptCompileException(Message.Fmt("privaro_ft.bad_language", language));
			// A namespace maps to a folder, e.g. "A.B" to <ds>/A/B; an empty one means the whole
			// datastore.
			String folder = script.Equals("") ? datastore : GetScriptFile(datastore, script, "");
			if (!Directory.Exists(folder))
				throw new ScriptCompileException(Message.Fmt("privaro_ft.script_not_found", script, datastore));
			String[] sources = Directory.GetFiles(folder, "*." + language, SearchOption.AllDirectories);
			// Sorted so scripts compile in the same order on every run.
			Array.Sort(sources);
			foreach (String source in sources)
			{
				// Turns the source path into the dotted script name, e.g. <ds>/A/B/Name.cs gives
				// "A.B.Name".
				String name = Path.ChangeExtension(Path.GetRelativePath(datastore, source), null).Replace(Path.DirectorySeparatorChar, '.');
				// Sources under the datastore's top-level bin and logs folders are not scripts.
				if (name.StartsWith("bin.") || name.StartsWith("logs."))
					continue;
				String assembly = GetAssemblyFile(datastore, name);
				// A script is compiled when everything is forced, when it has no DLL yet, or when
				// its DLL is older than its source (UTC write times).
				if (action == CompileAction.RECOMPILEALL || !File.Exists(assembly) || File.GetLastWriteTimeUtc(assembly) < File.GetLastWriteTimeUtc(source))
					Compile(datastore, name, source);
			}
		}

		private void Compile(String datastore, String name, String source)
		{
			String bin = Path.Combine(datastore, "bin");
			Directory.CreateDirectory(bin);
			// The references are resolved, and copied, once for all the scripts this command compiles.
			if (metadata == null)
			{
				metadata = new List<MetadataReference>();
				foreach (String path in GetReferencePaths(datastore, bin))
					metadata.Add(MetadataReference.CreateFromFile(path));
			}

			String text = File.ReadAllText(source);
			Compilation compilation;
			// VB sources get System and Microsoft.VisualBasic as global imports; any other source
			// is compiled as C#.
			if (source.EndsWith(".vb"))
				compilation = VisualBasicCompilation.Create(name, new[] { VisualBasicSyntaxTree.ParseText(text, path: source) }, metadata,
					new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary, globalImports: GlobalImport.Parse("System", "Microsoft.VisualBasic")));
			else
				compilation = CSharpCompilation.Create(name, new[] { CSharpSyntaxTree.ParseText(text, path: source) }, metadata,
					new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

			// Emitting to memory first means a failed compile leaves the previous DLL untouched.
			MemoryStream image = new MemoryStream();
			EmitResult result = compilation.Emit(image);
			if (!result.Success)
				throw new ScriptCompileException(String.Join(Environment.NewLine, result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
			String assembly = GetAssemblyFile(datastore, name);
			File.WriteAllBytes(assembly, image.ToArray());
			Console.WriteLine(Message.Fmt("privaro_ft.script_compiled", name, assembly));
		}

		/// <summary>
		/// The framework's assemblies, then each reference: a path, absolute or relative to the
		/// datastore, or a framework assembly's file name. A referenced assembly outside the
		/// framework is copied beside the scripts, where playback finds it.
		/// </summary>
		private List<String> GetReferencePaths(String datastore, String bin)
		{
			// The folder of the assembly that defines object, i.e. the running runtime's folder;
			// all of its DLLs are referenced.
			String framework = Path.GetDirectoryName(typeof(object).Assembly.Location);
			List<String> paths = Directory.GetFiles(framework, "*.dll").ToList();
			// Entries are separated by ';', trimmed, and empty ones dropped, e.g. "lib/a.dll;
			// ;System.Xml.dll" gives two.
			foreach (String reference in references.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				// A rooted reference stays as given, because Path.Combine drops the datastore; a
				// relative one is taken from the datastore.
				String path = Path.Combine(datastore, FileManager.ToHostFileName(reference));
				if (!File.Exists(path))
					path = Path.Combine(framework, reference);
				if (!File.Exists(path))
					throw new ScriptCompileException(Message.Fmt("privaro_ft.reference_not_found", reference));
				String copy = Path.Combine(bin, Path.GetFileName(path));
				// Copied over any older copy unless it lies under the framework folder or is
				// already the file in bin.
				if (!path.StartsWith(framework) && Path.GetFullPath(path) != Path.GetFullPath(copy))
					File.Copy(path, copy, true);
				// The original path is referenced, not the copy.
				paths.Add(path);
			}
			return paths;
		}
	}
}

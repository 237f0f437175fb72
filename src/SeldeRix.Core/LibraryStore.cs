/*
 * Keeps a case-insensitive map of library entries keyed by port key and mirrors it to library.json
 * in the given directory. The constructor loads the file once. Every mutation goes through Change,
 * which edits a copy under a lock, writes the whole list to disk and only then swaps it in, so
 * readers see only states that were saved.
 */
using System.Text.Json;
namespace SeldeRix.Core;
public sealed class LibraryStore
{
    private readonly string _file;
    private readonly object _gate=new();
    private Dictionary<string,LibraryEntry> _entries=new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// If the JSON is malformed, a copy is saved as library.json.invalid-&lt;unix seconds&gt; and
    /// the store starts empty, so the next write replaces the original file.
    /// </summary>
    public LibraryStore(string directory){_file=Path.Combine(directory,"library.json");try{foreach(var e in JsonFiles.Read<List<LibraryEntry>>(_file)??new()) _entries[e.Key]=e;}catch(JsonException){File.Copy(_file,_file+".invalid-"+DateTimeOffset.UtcNow.ToUnixTimeSeconds(),true);}}
    public IReadOnlyList<LibraryEntry> Entries{get{lock(_gate)return _entries.Values.ToArray();}}
    public LibraryEntry? Find(Port port){lock(_gate)return _entries.GetValueOrDefault(port.Key);}
    public void Add(Port port){Change(map=>map.TryAdd(port.Key,new LibraryEntry(port)));}
    public void Put(LibraryEntry entry){Change(map=>map[entry.Key]=entry);}
    public void Remove(Port port){Change(map=>map.Remove(port.Key));}
    /// <summary>
    /// Any other entry pointing at the same full executable path is dropped, so one executable
    /// belongs to only one port. The path comparison ignores case only on Windows.
    /// </summary>
    public void Import(Port port,string executable){var path=Path.GetFullPath(executable);if(!File.Exists(path))throw new FileNotFoundException(path);Change(map=>{var conflict=map.Values.FirstOrDefault(e=>string.Equals(e.Executable,path,OperatingSystem.IsWindows()?StringComparison.OrdinalIgnoreCase:StringComparison.Ordinal));if(conflict is not null&&conflict.Key!=port.Key)map.Remove(conflict.Key);map[port.Key]=new LibraryEntry(port,path,Path.GetDirectoryName(path));});}
    /// <summary>
    /// If Write throws, _entries keeps its old value.
    /// </summary>
    private void Change(Action<Dictionary<string,LibraryEntry>> update){lock(_gate){var next=new Dictionary<string,LibraryEntry>(_entries,StringComparer.OrdinalIgnoreCase);update(next);JsonFiles.Write(_file,next.Values.ToArray());_entries=next;}}
}

/*
 * A writable profile of values keyed by section and entry. It extends IReadOnlyProfile with
 * renaming, a read-only flag, edits, DataSet replacement and a read-only clone, and it announces
 * edits through the Changing and Changed events.
 */
using System;
using System.Data;
using EvdeNo.Common.FromBase.Events;

namespace EvdeNo.Common.FromBase.Interfaces
{
  public interface IProfile : IReadOnlyProfile
	{
		string   Name            { get; set; }
		bool     ReadOnly        { get; set; }
    
		void     SetValue        (string section, string entry, Object value);			
		void     RemoveEntry     (string section, string entry);
		void     RemoveSection   (string section);

    void SetDataSet(DataSet ds);

    IReadOnlyProfile CloneReadOnly();

		event EventHandler<ProfileChangingArgs> Changing;
		event EventHandler<ProfileChangedArgs>  Changed;
	}
}

/*
 * Cloneable file-name settings saved to a file (optionally a named section) and loaded from a
 * section, plus a delegate choosing a creation mode.
 */
using System;
using Newtonsoft.Json;

namespace DocumentCapture {
    public interface IFileNameSetting : ICloneable {
		void Save(string fileName);
		void Save(string fileName, string sectionName);
		void Load(string fileName, string sectionName);
	}

    public delegate DocumentCaptureCore.FileNameCreationMode FileNameRequiredDelegate(DocumentCaptureCore.FileNameCreationMode defaultFileNameCreationMode);

    public interface IFileNameSetting2 : IFileNameSetting, ICloneable {
        Guid Id { get; }
    }
}

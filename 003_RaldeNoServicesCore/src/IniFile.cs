using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RaldeNo.Services.Core
{
    /// <summary>
    /// Arquivo .ini simples: [Seção] e linhas chave=valor. Chaves mantêm a caixa, e a linha se
    /// divide só no primeiro '=', porque os valores Base64 do Cripto terminam em '='.
    /// Um arquivo ausente é lido como vazio.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Section names match case-sensitively. Each section keeps its keys in file order.
        /// </summary>
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> _sections =
            new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.Ordinal);

        public IniFile(string path)
        {
            // With no file, everything reads as empty and SaveSettings can still create it.
            if (!File.Exists(path))
            {
                return;
            }

            List<KeyValuePair<string, string>> current = null;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                // Only a ';' or '#' at the start of the trimmed line makes a comment. Text after a
                // value stays part of the value.
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = GetSection(line.Substring(1, line.Length - 2).Trim(), true);
                    continue;
                }

                var separator = line.IndexOf('=');
                // Lines before the first section are dropped, as are lines with no '=' or with
                // nothing before it. "a=b=" gives key "a" and value "b=".
                if (current == null || separator <= 0)
                {
                    continue;
                }

                // Duplicate keys are all kept. Get, Add and Delete each act on the first match
                // only.
                current.Add(new KeyValuePair<string, string>(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim()));
            }
        }

        /// <summary>Valor da chave, ou null quando a seção ou a chave não existem.</summary>
        public string GetSetting(string section, string key)
        {
            var entries = GetSection(section, false);
            var index = IndexOf(entries, key);

            return index < 0 ? null : entries[index].Value;
        }

        /// <summary>Adiciona a chave, ou substitui o valor quando ela já existe.</summary>
        public void AddSetting(string section, string key, string value)
        {
            var entries = GetSection(section, true);
            var index = IndexOf(entries, key);
            var entry = new KeyValuePair<string, string>(key, value);

            if (index < 0)
            {
                entries.Add(entry);
            }
            else
            {
                entries[index] = entry;
            }
        }

        public void DeleteSetting(string section, string key)
        {
            var entries = GetSection(section, false);
            var index = IndexOf(entries, key);

            if (index >= 0)
            {
                entries.RemoveAt(index);
            }
        }

        /// <summary>Chaves da seção, numa cópia: quem enumera pode apagar chaves enquanto isso.</summary>
        public List<string> EnumSection(string section)
        {
            var entries = GetSection(section, false);

            return entries == null ? new List<string>() : entries.Select(entry => entry.Key).ToList();
        }

        /// <summary>
        /// Comments and blank lines skipped on load are not written back.
        /// </summary>
        public void SaveSettings(string path)
        {
            var builder = new StringBuilder();
            foreach (var section in _sections)
            {
                builder.AppendLine("[" + section.Key + "]");
                foreach (var entry in section.Value)
                {
                    builder.AppendLine(entry.Key + "=" + entry.Value);
                }

                builder.AppendLine();
            }

            File.WriteAllText(path, builder.ToString());
        }

        /// <summary>
        /// With create false, an unknown section gives null. IndexOf and EnumSection treat null as
        /// empty.
        /// </summary>
        private List<KeyValuePair<string, string>> GetSection(string section, bool create)
        {
            List<KeyValuePair<string, string>> entries;
            if (!_sections.TryGetValue(section, out entries) && create)
            {
                entries = new List<KeyValuePair<string, string>>();
                _sections.Add(section, entries);
            }

            return entries;
        }

        private static int IndexOf(List<KeyValuePair<string, string>> entries, string key)
        {
            // Keys match case-sensitively: "Port" and "port" are two keys.
            return entries == null ? -1 : entries.FindIndex(entry => string.Equals(entry.Key, key, StringComparison.Ordinal));
        }
    }
}

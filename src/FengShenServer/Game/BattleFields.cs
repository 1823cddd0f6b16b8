/*
 * Keeps battle fields by name, lazily dropping any entry whose Enable flag is cleared whenever
 * GetField or RemoveField looks it up. Callers should add through AddField and look up through
 * GetField so that disabled fields never surface.
 */
using System;
using System.Collections.Generic;

namespace FengShenServer.Game
{
    public class BattleFields
    {
        public BattleFields()
        {
            fields = new Dictionary<string, IBattleField>();
        }

        public void AddField(string fieldName, IBattleField field)
        {
            IBattleField oldField = GetField(fieldName);
            if (oldField != null)
            {
                // The new field is not stored; the old one is disabled so the next lookup removes
                // it, which frees the name for a later AddField.
                oldField.Enable = false;
                SvLogger.Info("Field conflict");
            }
            else
            {
                fields[fieldName] = field;
                SvLogger.Debug("Field INFO: fields={0}", fields.Count);
            }
        }

        public IBattleField GetField(string fieldName)
        {
            IBattleField field;
            fields.TryGetValue(fieldName, out field);
            if (field != null && !field.Enable)
            {
                field = null;
                fields.Remove(fieldName);
            }
            return field;
        }

        public void RemoveField(string fieldName)
        {
            IBattleField field;
            fields.TryGetValue(fieldName, out field);
            // Removes the entry only if it is already disabled; an enabled field under this name
            // stays registered.
            if (field != null && !field.Enable)
            {
                field = null;
                fields.Remove(fieldName);
            }
        }

        private Dictionary<string, IBattleField> fields;
    }
}

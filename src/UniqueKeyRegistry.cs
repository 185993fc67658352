/*
 * Keeps a set of string keys in one shared instance got from GetInstance. TryRegister returns true
 * only the first time a key is added; a repeat returns false and changes nothing. Calling the
 * constructor directly throws once that instance exists.
 */
using System;
using System.Collections.Generic;

public sealed class UniqueKeyRegistry {
	private static UniqueKeyRegistry instance;
    private Dictionary<string, bool> keys = new Dictionary<string, bool>();
    public UniqueKeyRegistry() {
        if (instance != null) {
            throw new Exception(StringTable.Get(-1126963682));
        }
    }
    #region Methods

    public static UniqueKeyRegistry GetInstance() {
        if (instance == null) {
            instance = new UniqueKeyRegistry();
        }
        return instance;
    }

    public bool TryRegister(string key) {
        if (keys.ContainsKey(key)) {
            return false;
        }
        keys.Add(key, true);
        return true;
    }

    public bool IsRegistered(string key) {
        return keys.ContainsKey(key);
    }

    #endregion
}

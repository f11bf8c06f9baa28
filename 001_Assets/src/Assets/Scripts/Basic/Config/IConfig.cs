/*
 * String encoder and decoder delegates, plus IConfig, which loads config entries of type T into a
 * list and saves one entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DALRITRO.Basic.Config {
    public delegate object decoder(string target);
    public delegate string encoder(object target);

    public interface IConfig {
        void Load<T>(string cfgName, List<Data> dataSet, List<FieldAttribute> lstField) where T : Data, new();
        void Save(string cfgName, Data data, List<FieldAttribute> lstField);
    }
}

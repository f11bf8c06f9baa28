/*
 * Exposes only the shared short-key setting, read fresh from the protocol singleton on each call;
 * it stores nothing and writes no values.
 */
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;
using Assets.Target.App.Game.Network.com.selritor.moba.data;

namespace AssemblyCSharp
{
    public class SFSEntity2UserVariableWriter
    {
        public SFSEntity2UserVariableWriter() { }

        #region IEntityDataConvertorConfig

        public bool useShortKey()
        {
            return ProtocolSpec.singleton.UseShortKey;
        }

        #endregion
    }
}

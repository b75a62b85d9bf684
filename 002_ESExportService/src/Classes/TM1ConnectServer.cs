namespace ESExportService.Classes
{
    using System;
    using ESObjects;
    public class TM1ConnectServer
    {
        public string Name { get; set; }
        public string Uri { get; set; }
        public string WorkingDirectory { get; set; }
        public string ExportPath { get; set; }
        /// <summary>
        /// Holds the per-server connection settings that GetESConfig turns into an ESConfig.
        /// </summary>
        public ConnectData ConnectData { get; set; }
        /// <summary>
        /// Defaults to None, so a server whose JSON omits ProcType keeps that value.
        /// </summary>
        private ESProcessDatasourceType _procType = ESProcessDatasourceType.None;
        public ESProcessDatasourceType ProcType
        {
            get
            {
                return this._procType;
            }
            set
            {
                this._procType = value;

            }
        }
    }
}

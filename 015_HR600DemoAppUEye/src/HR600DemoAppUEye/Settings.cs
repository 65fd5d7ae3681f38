/*
 * Process-wide settings object reached through Instance; the private constructor limits it to the
 * single static copy. Of its four values, only AlgorithmInitFileName goes through IStorable Load
 * and Save; the exposure values and ImageSavePath live only in memory.
 */
using DorviTro.Core;
using DorviTro.Core.Utils;

namespace HR600DemoAppUEye
{
    class Settings : IStorable
    {
        static Settings instance = new Settings();

        private string imageSavePath;
        private int exposurePLTopLights;
        private int exposurePLBackLights;
        private string algorithmInitFileName;

        public int ExposurePLTopLights
        {
            get { return exposurePLTopLights; }
            set { exposurePLTopLights = value; }
        }

        public int ExposurePLBackLights
        {
            get { return exposurePLBackLights; }
            set { exposurePLBackLights = value; }
        }

        public string ImageSavePath
        {
            get { return imageSavePath; }
            set { imageSavePath = value; }
        }

        public string AlgorithmInitFileName
        {
            get { return algorithmInitFileName; }
            set { algorithmInitFileName = value; }
        }

        private Settings()
        {
        }

        public static Settings Instance
        {
            get
            {
                return instance;
            }
        }

        void IStorable.Load(CfgNode node)
        {
            // Load and Save use the same key string, so changing it on one side breaks the round
            // trip with stored nodes. The current file name is passed in alongside the key.
            this.algorithmInitFileName = node.GetValue<string>("AlgorithmInitFileName", AlgorithmInitFileName);
        }

        void IStorable.Save(CfgNode node)
        {
            node.SetValue<string>("AlgorithmInitFileName", AlgorithmInitFileName);
        }

    }
}

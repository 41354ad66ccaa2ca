/*
 * Runs one scan through a ScanController, which is created and initialized on the first call and
 * reused afterwards. For each scan, a ScanServer is started with the caller's action, and the
 * controller is given the server's client handle string. Scan waits for the server task before it
 * returns.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace DocumentCapture {
    class ScanCommand {
        private DeviceInfo deviceInfo;
        private Window parent;
        private ScanController controller;

        /// <summary>
        /// スキャン設定。get/set時は対象のインスタンスをリターンする
        /// </summary>
        public ScanSetting ScanSetting { get; set; } = new ScanSetting();

        //コンストラクタ
        public ScanCommand(DeviceInfo deviceInfo, Window parent) {
            this.deviceInfo = deviceInfo;
            this.parent = parent;
        }
        private void OnScan(string fileName) {
        }

        //イメージスキャナのScan処理
        public async Task<ScanResponse> Scan(Action<string> scanAction) {
            if (null == controller) {
                ScanController newController = new ScanController();
                await newController.Initialize(null, this.parent, deviceInfo.DriverInfo.Name);
                controller = newController;
            }

            System.Threading.Tasks.Task task = null; //nullチェックをさせるために敢えて初期化　つまりnullでもOK
            try {
                using (ScanServer server = new ScanServer()) {
                    controller.PipeServerHandleString = server.ClientHandleString;
                    // When the server task ends, the continuation disposes the server. The finally
                    // block waits on this continuation task.
                    task = server.StartTask(scanAction).ContinueWith((_) => {
                        server.Dispose();
                    });
                    // スキャン呼出
                    ScanResponse rsp = await controller.StartScan(parent, this.ScanSetting);
                    return rsp;
                }
            } finally {
                // WIAではないドライバ選択時にWaitから戻らず落ちるケースがあったので、
                // 落ちることはほぼないがとりあえず継続できるように抑止をかけている
                try {
                    // If an exception occurs before the task is assigned, task is null. The
                    // resulting exception is swallowed here, along with any failure from the
                    // server task.
                    task.Wait();
                    task.Dispose();
                }
                catch {
                }
            }
        }
    }
}

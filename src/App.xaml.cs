/*
 * Keeps the app to one running instance: on startup it tries to take a named mutex without
 * waiting, and if another process holds it, shows a message and shuts down; on exit it releases
 * the mutex only if this instance still holds it.
 */
using System.Windows;
using System.Threading;

namespace iTranslatorNet
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        //多重起動防止処理
        private static Mutex mutex = null;

        //アプリケーションが開始された時に毎度行われる処理
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //一意な名称でミューテックスオブジェクトを名前付きで生成
            mutex = new Mutex(false, "MutexInstance");

            //ミューテックスの所有権を取得できたかどうか判定する
            //もし失敗していたら以下の処理
            if (!mutex.WaitOne(0, false))
            {
                //既に起動されているのでメッセージボックスで表示の上停止
                MessageBox.Show("既に起動されています。");
                // Setting the field to null makes Application_Exit, which Shutdown still raises,
                // skip ReleaseMutex on a mutex this instance never owned.
                mutex.Close();
                mutex = null;
                Shutdown();
            }
        }

        //アプリケーションが終了される時に行われる処理
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (mutex != null)
            {
                //ミューテックスを解放し閉じる
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}

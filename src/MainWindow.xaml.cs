/*
 * Drives a WPF translation window. The two combo boxes list language names that langDict maps to
 * codes; the translate button sends the input text with both codes to the Google AJAX translation
 * endpoint and shows the returned translatedText, or an empty string on any failure. Dictation
 * appends recognized phrases to the input in RecognizeMode.Single, restarting after each completed
 * phrase until its handlers are detached, and the synthesizer reads the output aloud.
 * isVoiceStarted, the button label and the two recognizer handlers must change together, as both
 * the translate and voice buttons do. Selected indexes persist in user settings, and files are
 * read and written as Shift_JIS.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Speech.Recognition;
using System.Web.Script.Serialization;
using System.Speech.Synthesis;
using System.Net;
using System.IO;
using System.Windows.Controls;
using Microsoft.Win32;

namespace iTranslatorNet
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {   
        //ファイル読込・保存用のファイル名
        private string fileName = null;

        //対象とする言語のリスト(日本語みたいな漢字の表記から、言語コード(en,jaなど)への変換をするためのListです)
        private Dictionary<string, string> langDict = new Dictionary<string, string>
        {
            { "日本語", "ja"},
            { "英語", "en"},
            { "フランス語", "fr" },
            { "ドイツ語", "de" },
            { "イタリア語", "it"},
            { "スペイン語", "es"},
            { "ポルトガル語", "pt"},
            { "オランダ語", "nl"},
            { "ギリシャ語", "el"},
            { "ノルウェー語", "no"},
            { "スウェーデン語", "sv"},
            { "フィンランド語", "fi"},
            { "ロシア語", "ru"},
            { "デンマーク語", "da"},
            { "ブルガリア語", "bg"},
            { "チェコ語", "cs"},
            { "ポーランド語", "pl"},
            { "ベトナム語", "vi"},
            { "中国語", "zh-CN"},
            { "韓国語", "ko"}
        };

        /// ★認識エンジン
        private static SpeechRecognitionEngine sre = new SpeechRecognitionEngine();
        //★合成エンジン
        private static SpeechSynthesizer ss = new SpeechSynthesizer();
        //Google翻訳用のJSON
        private JavaScriptSerializer serializer = new JavaScriptSerializer();
        //音声入力処理中に真になるフラグ
        private bool isVoiceStarted = false;


        public MainWindow()
        {
            InitializeComponent();
        }

        //〜〜翻訳ボタンがクリックされた時の処理
        private void buttonTranslate_Click(object sender, RoutedEventArgs e)
        {
            //出力欄を空にする
            textOutput.Text = "";
            //プログレスバーをゼロにする
            progressBar.Value = 0;

            //〜〜音声入力が行われているか否かで挙動が変わる
            if(isVoiceStarted)
            {
                //音声入力中であれば以下の処理を実行
                //〜〜音声入力中だったので停止させる
                //〜〜ボタンの表示を元に戻す
                buttonVoiceInput.Content = "音声入力(Input)";
                //〜〜音声の入力処理を停止する
                sre.RecognizeAsyncStop();
                //〜〜フラグを変更する
                isVoiceStarted = false;
                // Detaching here keeps the handlers from being attached twice, because the voice
                // button adds them again each time it starts dictation; a double subscription
                // would append every phrase twice.
                sre.SpeechRecognized -= Recognized;
                sre.RecognizeCompleted -= RecognizeCompleted;
            }
            //以下実際に翻訳を実行
            //〜〜inputの文章とoutputの文章のそれぞれの種類を取得し、入力の欄にある文章と引数として翻訳を実行する
            string translatedText = doTranslate(textInput.Text, langDict[comboBoxInput.Text], langDict[comboBoxOutput.Text]);
            //〜〜翻訳した文章を出力の欄に入力する
            textOutput.Text = translatedText;
            //〜〜プログレスバーにはとりあえず100と入れておく
            progressBar.Value = 100;
        }

        //〜〜翻訳を実行する関数
        //〜〜agr(0) : 翻訳対象の文章
        //〜〜agr(1) : 入力文章の種類
        //〜〜agr(2) : 出力文章の種類
        //〜〜return : 翻訳された文章
        private string doTranslate(string text, string modeInput, string modeOutput)
        {
            //翻訳URLの作成
            string url = string.Format("http://ajax.googleapis.com/ajax/services/language/translate?v=1.0&q={0}&langpair={1}|{2}", UrlEncode(text, System.Text.Encoding.UTF8), modeInput, modeOutput);
            //HTTPへのリクエストを作成
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

            // Any failure yields an empty string: network errors, a non-OK status or JSON that
            // does not match the classes below. An exception is also shown in a message box.
            try
            {
                // Declared outside the using blocks so the text survives after the reader and
                // response are disposed.
                string rawResult;
                //responseを用意する
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                //JSON結果の読み込み
                using (StreamReader reader = new StreamReader(res.GetResponseStream()))
                {
                    // Only the body is read here; a non-success HTTP status makes GetResponse
                    // throw a WebException, which the catch shows, so the responseStatus check
                    // below tests the code inside the JSON payload against 200.
                    rawResult = reader.ReadToEnd();
                }
                //JSONのデータをデータ型に変換する
                GoogleAjaxResponse<TranslationResponse> result = serializer.Deserialize<GoogleAjaxResponse<TranslationResponse>>(rawResult);

                //結果的に入力された文章が取得できたのかどうか判定する処理
                if (result != null                                      //〜〜取得できたら
                    && result.responseData != null                      //〜〜データが返ってきていたら
                    && result.responseData.responseStatus == HttpStatusCode.OK) //〜〜応答自体のステータスがOKだったら
                {
                    //〜〜翻訳された文章を返す
                    return result.responseData.translatedText;
                }else{
                    //〜〜取得できていないならからっぽを返す
                    return string.Empty;
                }
            }catch(Exception ex){
                //〜〜例外が発生したならメッセージボックスで表示し、からっぽ
                MessageBox.Show(ex.Message);
                return string.Empty;
            }
        }

        //〜〜URLエンコード
        public static string UrlEncode(string s, System.Text.Encoding enc)
        {
            // Works on the encoded bytes rather than chars, so a multibyte character becomes one
            // %XX per byte: with UTF-8, "あ" (bytes E3 81 82) gives %E3%81%82, and "a b!" gives
            // a+b%21.
            System.Text.StringBuilder retStr = new System.Text.StringBuilder();
                        
            // バイト型に変換
            byte[] bytes = enc.GetBytes(s);            
            for (int i = 0; i < bytes.Length; i++)
            {
                // Comparing the byte with char literals compares code values, so only ASCII
                // letters and digits stay literal; '-', '.', '_' and '~' are escaped as well, and
                // every byte of 0x80 or above falls outside the ranges and is escaped.
                byte c = bytes[i];
                //変換対象の場合変換を行う。
                if (c == ' ') retStr.Append('+');
                else if ((c < '0' || c > '9') && (c < 'A' || c > 'Z') && (c < 'a' || c > 'z')) retStr.Append("%" + c.ToString("X2"));
                else retStr.Append((char)c);
            }
            return retStr.ToString();
        }

        // URLデコード
        public static string UrlDecode(string s, System.Text.Encoding enc)
        {
            // Collects raw bytes and decodes them with enc only at the end, so %XX sequences that
            // together form one multibyte character are joined first: %E3%81%82 with UTF-8 gives
            // "あ", and '+' becomes a space.
            List<byte> bytes = new List<byte>();

            // 置換
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // A '%' consumes the next two characters by advancing i twice inside the
                // expression, and the loop increment then moves past them; other characters are
                // cast straight to a byte, which matches UrlEncode's ASCII output.
                if (c == '%')
                {
                    // 変換対象の場合変換を行う。
                    // エンコード変換
                    bytes.Add((byte)int.Parse(s[++i].ToString() + s[++i].ToString(), System.Globalization.NumberStyles.HexNumber) );
                }else if (c == '+'){
                    // +は半角スペース
                    bytes.Add((byte)' ');
                }else{
                    // バイト変換
                    bytes.Add((byte)c);
                }
            }
            // byte配列を文字列に変換
            return enc.GetString(bytes.ToArray(), 0, bytes.Count);
        }
    
        //〜〜ウィンドウが開かれた時に次のsubが読み込まれる
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //〜〜comboBoxInput,OutputにListの要素を入れていく
            comboBoxInput.Items.Add("日本語");
            // Each item string is used as a langDict key when translating, so it must match a key
            // exactly; a name missing from langDict makes the translate click throw
            // KeyNotFoundException.
            comboBoxInput.Items.Add("英語");
            comboBoxInput.Items.Add("フランス語");
            comboBoxInput.Items.Add("ドイツ語");
            comboBoxInput.Items.Add("イタリア語");
            comboBoxInput.Items.Add("スペイン語");
            comboBoxInput.Items.Add("ポルトガル語");
            comboBoxInput.Items.Add("オランダ語");
            comboBoxInput.Items.Add("ギリシャ語");
            comboBoxInput.Items.Add("ノルウェー語");
            comboBoxInput.Items.Add("スウェーデン語");
            comboBoxInput.Items.Add("フィンランド語");
            comboBoxInput.Items.Add("ロシア語");
            comboBoxInput.Items.Add("デンマーク語");
            comboBoxInput.Items.Add("ブルガリア語");
            comboBoxInput.Items.Add("チェコ語");
            comboBoxInput.Items.Add("ポーランド語");
            comboBoxInput.Items.Add("ベトナム語");
            comboBoxInput.Items.Add("中国語");
            comboBoxInput.Items.Add("韓国語");
            // The stored value is a position in this list, so the item order must stay fixed for a
            // saved setting to select the same language; the defaults 0 and 1 pick 日本語 and 英語.
            comboBoxInput.SelectedIndex = Properties.Settings.Default.SettingInput;

            // Same names in the same order as the input box, since SettingOutput indexes this list
            // the same way.
            comboBoxOutput.Items.Add("日本語");
            comboBoxOutput.Items.Add("英語");
            comboBoxOutput.Items.Add("フランス語");
            comboBoxOutput.Items.Add("ドイツ語");
            comboBoxOutput.Items.Add("イタリア語");
            comboBoxOutput.Items.Add("スペイン語");
            comboBoxOutput.Items.Add("ポルトガル語");
            comboBoxOutput.Items.Add("オランダ語");
            comboBoxOutput.Items.Add("ギリシャ語");
            comboBoxOutput.Items.Add("ノルウェー語");
            comboBoxOutput.Items.Add("スウェーデン語");
            comboBoxOutput.Items.Add("フィンランド語");
            comboBoxOutput.Items.Add("ロシア語");
            comboBoxOutput.Items.Add("デンマーク語");
            comboBoxOutput.Items.Add("ブルガリア語");
            comboBoxOutput.Items.Add("チェコ語");
            comboBoxOutput.Items.Add("ポーランド語");
            comboBoxOutput.Items.Add("ベトナム語");
            comboBoxOutput.Items.Add("中国語");
            comboBoxOutput.Items.Add("韓国語");
            comboBoxOutput.SelectedIndex = Properties.Settings.Default.SettingOutput;
        }

        //〜〜入力文章の種類が変更された時に行われる
        private void comboBoxInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //〜〜以前のものから変更されていたら
            if (comboBoxInput.SelectedIndex != Properties.Settings.Default.SettingInput)
            {
                //〜〜入力欄と出力欄を空に
                textInput.Text = "";
                // Both fields are cleared because the input text no longer matches its language
                // and the output was produced from it.
                textOutput.Text = "";
            }
            //〜〜現在の入力文章の種類のインデックス番号を設定に保存
            Properties.Settings.Default.SettingInput = comboBoxInput.SelectedIndex;
            // Save writes the user-scoped settings at once, on every change, including each of the
            // two changes made by the swap in convertButton_Click.
            Properties.Settings.Default.Save();
        }
            
        //〜〜出力文章の種類が変更された時の処理
        private void comboBoxOutput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the output is cleared; the input text is still valid for a new target language.
            if (comboBoxOutput.SelectedIndex != Properties.Settings.Default.SettingOutput)
            {
                textOutput.Text = "";
            }
            Properties.Settings.Default.SettingOutput = comboBoxOutput.SelectedIndex;
            Properties.Settings.Default.Save();
        }

        //〜〜音声出力ボタンがクリックされた時に下記の処理を行う
        private void buttonVoiceOutput_Click(object sender, RoutedEventArgs e)
        {
            // Speak is synchronous, so the window does not respond until the whole output text has
            // been spoken.
            ss.Speak(textOutput.Text);
        }

        //〜〜言語変換ボタンがクリックされた時の処理
        private void convertButton_Click(object sender, RoutedEventArgs e)
        {
            //〜〜入力文章の欄と出力文章の欄を空にする
            textInput.Text = "" ;
            textOutput.Text = "" ;

            //〜〜入力文章欄の言語種類ボックスと出力文章欄の言語種類ボックスを入れ替える
            int temp = comboBoxInput.SelectedIndex;
            // Each assignment raises its SelectionChanged handler, which clears text already
            // emptied above and saves the new index, so the swap persists. Example: input 0 (日本語)
            // and output 1 (英語) become 1 and 0.
            comboBoxInput.SelectedIndex = comboBoxOutput.SelectedIndex;
            comboBoxOutput.SelectedIndex = temp;
        }

        //〜〜音声認識されたら
        private void Recognized(object sender, RecognitionEventArgs e)
        {
            //認識結果をコンソールに出力する
            Console.WriteLine("e.Result.Text=" + e.Result.Text);

            //認識結果を画面に表示する
            textInput.Text += e.Result.Text;
        }

        //〜〜音声の認識が終了した際の処理
        private void RecognizeCompleted(object sender, RecognizeCompletedEventArgs e)
        {
            //無音が続いた場合を考慮して処理を継続
            try
            {
                //再度認識の開始を要求する
                sre.RecognizeAsync(RecognizeMode.Single);
            }
            catch (InvalidOperationException)
            {
            }
        }   

        //〜〜音声入力ボタンが押された時
        private void buttonVoiceInput_Click(object sender, RoutedEventArgs e)
        {
            // Both branches depend on the flag being flipped once at the end of this method.
            // Only a failed start returns early, after putting the label and handlers back, so
            // the flag stays false.
            if (!isVoiceStarted)
            {
                //〜〜フラグが立っていない場合
                //ボタンの表示を変更
                buttonVoiceInput.Content = "入力停止(Stop)";
                //すでに入力されていた内容を消去
                textInput.Text = "";

                //ディクテーション(音声入力をテキストに変換する。一般的な音声入力)の文法で認識を行う
                sre.LoadGrammar(new DictationGrammar());
                //音声が認識された時に実行する処理を登録
                sre.SpeechRecognized += Recognized;
                //音声認識が終了した時に実行する処理を登録
                sre.RecognizeCompleted += RecognizeCompleted;

                // An InvalidOperationException here, for example when no input device is available
                // or the recognizer is still busy after a stop, is shown and the start is undone.
                try
                {
                    //デフォルトのオーディオデバイスを入力元に設定する
                    sre.SetInputToDefaultAudioDevice();
                    //音声の認識を非同期に開始する
                    sre.RecognizeAsync(RecognizeMode.Single);
                }
                catch (InvalidOperationException ex)
                {
                    MessageBox.Show(ex.Message);
                    buttonVoiceInput.Content = "音声入力(Input)";
                    sre.SpeechRecognized -= Recognized;
                    // Removing RecognizeCompleted matters most: while attached it restarts
                    // recognition after every finished phrase, so dictation would keep running
                    // with the label showing it stopped.
                    sre.RecognizeCompleted -= RecognizeCompleted;
                    return;
                }
            }
            else
            {
                //表示を変更
                buttonVoiceInput.Content = "音声入力(Input)";
                //認識を非同期に終了
                sre.RecognizeAsyncStop();
                //認識された時の処理を削除
                sre.SpeechRecognized -= Recognized;
                //認識が終了した時の処理を削除
                sre.RecognizeCompleted -= RecognizeCompleted;
            }

            //フラグを反転
            isVoiceStarted = !isVoiceStarted;
        }
        
        //〜〜終了が押された時の処理
        private void MenuItem_Quit_Click(object sender, RoutedEventArgs e)
        {
            //ウィンドウを閉じる
            Close();
        }

        //〜〜バージョン情報が押された時
        private void MenuItem_Version_Click(object sender, RoutedEventArgs e)
        {
            //バージョン情報をmessageboxで表示する
            MessageBox.Show("iTranslator for .NET (WPF) ver.1.0.0");
        }

        //〜〜alvoTo社のリンクが押された時
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a URL hands it to the shell, which opens it in the default
            // browser.
            System.Diagnostics.Process.Start("http://www.alvoto.org/");
        }

        //〜〜DReaMのリンクが押された時
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.alvoto.org/software/dream.htm");
        }

        /// <summary>ファイル入力が押された時の処理</summary>
        /// <param name="sender">イベントのsender</param>
        /// <param name="e">イベントe</param>
        private void buttonFileInput_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            // ShowDialog returns bool?, so comparing with true treats both a cancel (false) and
            // null as no selection.
            if (open.ShowDialog(this) == true)
            {
                //選択されたファイル名を保持する
                fileName = open.FileName;
                // Read as Shift_JIS, the same encoding buttonFileOutput_Click writes, so a saved
                // output file can be loaded again as input; fileName is kept even if reading
                // fails.
                try
                {
                    //ファイルを開く
                    using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        //ファイルのデータを読み込む
                        using (StreamReader sr = new StreamReader(stream, System.Text.Encoding.GetEncoding("shift_jis")))
                        {
                            //読み込みを実行し、入力文の欄にすべて入れ込む
                            textInput.Text = sr.ReadToEnd();
                        }
                    }
                }
                catch (Exception ex)
                {
                    //もし例外が発生したなら、メッセージボックスで表示する
                    MessageBox.Show(ex.Message);
                }
            }
        }

        //〜〜ファイル出力ボタンが押された時の処理
        private void buttonFileOutput_Click(object sender, RoutedEventArgs e)
        {
            //保存先を選択する
            SaveFileDialog save = new SaveFileDialog();
            if (save.ShowDialog(this) == true)
            {
                //選択されたファイル名を保持し、出力欄の内容を書き込む
                fileName = save.FileName;
                try
                {
                    // FileMode.Create truncates an existing file and FileShare.None blocks other
                    // opens while writing; characters Shift_JIS cannot represent are written as
                    // the encoder's replacement character.
                    using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        using (StreamWriter sw = new StreamWriter(stream, System.Text.Encoding.GetEncoding("shift_jis")))
                        {
                            sw.Write(textOutput.Text);
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }

    //Google翻訳APIの応答
    public class GoogleAjaxResponse<T>
    {
        /// <summary>
        /// default(T) is null for a class type such as TranslationResponse, so a JSON reply without
        /// responseData leaves this null, which doTranslate checks before reading it.
        /// </summary>
        public T responseData = default(T);
    }

    //翻訳の結果
    public class TranslationResponse
    {
        //翻訳された文章
        public string translatedText = string.Empty; 
        //詳細応答
        public object responseDetails = null;    
        //応答のステータス
        public HttpStatusCode responseStatus = HttpStatusCode.OK;    
    }
}

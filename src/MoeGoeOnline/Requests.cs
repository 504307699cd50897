/*
 * Wraps UnityWebRequest in coroutines for GET and POST calls that report back through callbacks
 * instead of return values. Each builds a request, applies optional headers and attaches a
 * buffering download handler. It then yields until the send completes and sorts the outcome into
 * success or an error string. The request is disposed before either callback runs, so results are
 * copied out first. The coroutines only move past the send when run by a Unity coroutine runner
 * such as StartCoroutine.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace MoeGoeOnline
{
    public class Requests
    {
        /// <summary>
        /// Headers are applied in list order. The list must be non-null, which both callers check
        /// before calling.
        /// </summary>
        private void SetHeaders(ref UnityWebRequest req, List<(string, string)> headers)
        {
            for (int i = 0; i < headers.Count; ++i)
            {
                req.SetRequestHeader(headers[i].Item1, headers[i].Item2);
            }
        }
        public System.Collections.IEnumerator GetReq(string uri, Action<byte[], string> callback, Action<string> errorCall, List<(string, string)> headers = null)
        {
            UnityWebRequest webRequest = new UnityWebRequest(uri, "GET");
            if (headers != null)
            {
                SetHeaders(ref webRequest, headers);
            }
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.disposeUploadHandlerOnDispose = true;
            webRequest.disposeDownloadHandlerOnDispose = true;
            // Execution resumes here only once the request has finished, so result is final when
            // the switch reads it.
            yield return webRequest.SendWebRequest();

            string error = "";
            byte[] data = null;
            string textData = null;
            // Connection, data-processing and HTTP status errors all log and keep the engine's
            // error text; only Success fills data and textData.
            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError("Error: " + webRequest.error);
                    error = webRequest.error;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError("HTTP Error: " + webRequest.error);
                    error = webRequest.error;
                    break;
                case UnityWebRequest.Result.Success:
                    data = webRequest.downloadHandler.data;
                    textData = webRequest.downloadHandler.text;
                    break;
            }
            // The flags set above make Dispose release both handlers as well, which is why the
            // byte array and text were read out first.
            webRequest.Dispose();

            // An empty error string selects success: callback receives the raw bytes and decoded
            // text. Otherwise errorCall receives the message.
            if (string.IsNullOrEmpty(error))
            {
                callback(data, textData);
            }
            else
            {
                errorCall(error);
            }
        }
        /// <summary>
        /// Sends the json string as a UTF-8 body and hands the parsed response to callback as a T.
        /// </summary>
        public System.Collections.IEnumerator PostReq<T>(string uri, string json, Action<T> callback, Action<string> errorCall, List<(string, string)> headers = null)
        {
            UnityWebRequest webRequest = new UnityWebRequest(uri, "POST");
            if (headers != null)
            {
                SetHeaders(ref webRequest, headers);
            }

            // UTF-8エンコードされたバイト配列を UploadHandlerRaw にボディとして設定する
            byte[] body = new System.Text.UTF8Encoding().GetBytes(json);
            webRequest.uploadHandler = new UploadHandlerRaw(body);

            // レスポンスボディを格納するための DownloadHandler を設定する
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.disposeDownloadHandlerOnDispose = true;
            webRequest.disposeUploadHandlerOnDispose = true;
            // リクエストの送信
            yield return webRequest.SendWebRequest();
            // レスポンスボディを受け取る
            string error = "";
            T res = default;
            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError("Error: " + webRequest.error);
                    error = webRequest.error;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError("HTTP Error: " + webRequest.error);
                    error = webRequest.error;
                    break;
                case UnityWebRequest.Result.Success:
                    // The response text is parsed into T with Unity's JsonUtility. On any error
                    // res stays default(T), and only errorCall runs.
                    res = JsonUtility.FromJson<T>(webRequest.downloadHandler.text);
                    break;
            }
            webRequest.Dispose();

            if (string.IsNullOrEmpty(error))
            {
                callback(res);
            }
            else
            {
                errorCall(error);
            }
        }

    }
}

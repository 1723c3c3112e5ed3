/*
 * Runs the WebSocket side of multi-phone control. Dropped links are retried up to three times, and
 * cleanup disposes every client and stops the session. Each WatsonWsClient is configured and wired
 * to update clipboard status views when replies arrive. Ordered text goes to the selected phones
 * either through a phone's own media stream client or as a JSON command over the shared
 * connections. Each ConnectionState in the dictionary carries the connection flags, retry count
 * and client that both the retry and cleanup paths read and change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Linq;
using System.Net.Security;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ZalveLix.Business;
using ZalveLix.Foundation;
using ZalveLix.Views;
using WatsonWebsocket;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiWinMonitorViewModel : ViewModelBase
    {
        #region [ 方法 ]

        /// <summary>
        /// 尝试恢复断开连接的客户端
        /// </summary>
        private void TryRecoverDisconnectedClients(List<string> links, ConcurrentDictionary<string, ConnectionState> connectionStates)
        {
            foreach (var link in links)
            {
                if (connectionStates.TryGetValue(link, out var state))
                {
                    // 检查是否需要重连（失去连接且未在重连中）
                    if (!state.IsConnected && !state.IsConnecting && state.RetryCount < 3)
                    {
                        // The count is raised before the attempt, so this method reconnects a link
                        // at most three times; once RetryCount reaches 3 the link is skipped.
                        // Setting IsConnecting keeps a later pass from starting a second attempt
                        // for the same link.
                        state.RetryCount++;
                        state.IsConnecting = true;

                        // 清理旧连接
                        if (state.Client != null)
                        {
                            // Disposal is not awaited, and the reference is cleared at once so the
                            // new connection starts without the old client; SafeDisposeAsync logs
                            // its own exceptions.
                            _ = SafeDisposeAsync(state.Client);
                            state.Client = null;
                        }

                        Serilog.Log.Warning("尝试重新连接 {0} (第 {1} 次尝试)", link, state.RetryCount);

                        // 重新建立连接
                        _ = EstablishConnectionAsync(link, connectionStates);
                    }
                }
            }
        }

        /// <summary>
        /// 清理资源
        /// </summary>
        private async Task CleanupResourcesAsync(ConcurrentDictionary<string, ConnectionState> connectionStates, string sessionId)
        {
            // Clients are stopped one after another, but their entries stay in the dictionary with
            // their Client references.
            foreach (var state in connectionStates.Values)
            {
                if (state.Client != null)
                {
                    await SafeDisposeAsync(state.Client);
                }
            }

            // The session is stopped only for a non-empty id; a failure is logged and not
            // rethrown, so cleanup still finishes, and a null response only gives a null message.
            if (!string.IsNullOrEmpty(sessionId))
            {
                try
                {
                    var resp = await VLogic.MultiControlStop(sessionId);
                    Serilog.Log.Warning("多控制会话已停止: {0}", resp?.msg);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "停止多控制会话时出错");
                }
            }
        }

        /// <summary>
        /// 配置WebSocket选项
        /// </summary>
        private void ConfigureWebSocketOptions(WatsonWsClient client)
        {
            client.ConfigureOptions(options =>
            {
                options.Proxy = null;
                // The server certificate is accepted only when the handshake reports no SSL policy
                // errors.
                options.RemoteCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                options.DangerousDeflateOptions = null;
                options.UseDefaultCredentials = false;
                options.KeepAliveInterval = TimeSpan.FromSeconds(2);
            });
        }

        /// <summary>
        /// 设置事件处理器
        /// </summary>
        private void SetupEventHandlers(WatsonWsClient client, string link)
        {
            client.MessageReceived += (_, e) =>
            {
                // Binary frames are ignored; only text frames are decoded as UTF-8.
                if (e.MessageType == WebSocketMessageType.Text)
                {
                    string json = Encoding.UTF8.GetString(e.Data);
                    try
                    {
                        // Blank or malformed JSON is dropped before parsing.
                        if (string.IsNullOrWhiteSpace(json) || !JsonExtends.IsValidJson(json))
                            return;

                        JsonElement jsonAll = V.ParseElement(json);
                        string type = V.As<string>(jsonAll, "type");
                        if (type == "KeyoardInfo" || type == "cutting")
                        {
                            // 收到数据后
                            var taskId = V.As<string>(jsonAll, "data.taskId");
                            // Any nonzero server status maps to 1 (failed) and zero to 0; for
                            // example, a status of 5 becomes 1.
                            var status = V.As<int>(jsonAll, "data.status");
                            // 统一搜索ClipboardStatusList实例并更新复制
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // 搜索当前窗口实例
                                var list = VDialogPageView.GetList<ClipboardStatusListView>(); // 搜索
                                // This runs on the UI thread through Dispatcher.Invoke, so the
                                // socket callback waits until every open ClipboardStatusListView
                                // has had SetStatus called with the task id.
                                list.ForEach(view =>
                                {
                                    if (view.DataContext is ClipboardStatusListViewModel dataContext)
                                    {
                                        dataContext.SetStatus(taskId, status != 0 ? 1 : 0); // 服务器返回的状态，0正常1复制失败
                                    }
                                });
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, json + " MessageReceived\n");
                    }
                }
            };
            // These handlers only log; they do not change any ConnectionState.
            client.ServerDisconnected += (_, _) => Serilog.Log.Warning("多控制连接已断开: {0}", link);
            client.ServerConnected += (_, _) => Serilog.Log.Information("多控制连接已建立: {0}", link);
        }

        /// <summary>
        /// 安全地释放WebSocket客户端
        /// </summary>
        private async Task SafeDisposeAsync(WatsonWsClient client)
        {
            try
            {
                // StopAsync runs only on a connected client, while Dispose is attempted either
                // way.
                if (client.Connected)
                    await client.StopAsync();

                client.Dispose();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "关闭WebSocket连接时出错");
            }
        }

        // 按顺序向选中的手机逐个发送文本的组控制函数
        public static async ValueTask<List<ClipboardStatusListItemViewModel>> GroupControlSendListOrderText(List<string> texts, bool agentInput, int start)
        {
            List<ClipboardStatusListItemViewModel> copys = [];
            var info = Self?.OrderPhoneSelectedList();
            // Texts pair with phones by position, so with 5 texts and 3 selected phones only the
            // first 3 texts are sent.
            int count = Math.Min(texts.Count, info?.Count ?? 0);
            if (count <= 0)
            {
                // An empty list comes back when there is no selection, no texts, or no current
                // instance.
                return copys;
            }
            for (int i = 0; i < count; i++)
            {
                // Phones with a media stream client get the text directly, as clipboard or typed
                // input, and add no status item.
                if (info?[i].MediaStreamClient != null)
                {
                    if (!agentInput)
                        info?[i].MediaStreamClient?.SendClipBoardForControl(texts[i]);
                    else
                        info?[i].MediaStreamClient?.SendTextForControl(texts[i]);
                }
                else
                {
                    string piplineCommand = "";
                    // 用于发送文本的复制指令
                    if (agentInput)
                        piplineCommand = VVideoCommand.InputText(texts[i], 1, $"{start}");
                    else
                        piplineCommand = VVideoCommand.Cutting(texts[i], $"{start}");
                    // The command is embedded as raw JSON in the data field, addressed to the
                    // phone's userCardId with type "fd".
                    string command = $$"""
                        { 
                            "target":"{{info[i].PhoneVM.Phone.userCardId}}",
                            "type":"fd",
                            "data":{{piplineCommand}}
                        }
                        """;

                    // Status 2 marks the item as sent and pending; its TaskId is the value a later
                    // "KeyoardInfo" or "cutting" reply carries in data.taskId.
                    copys.Add(new ClipboardStatusListItemViewModel
                    {
                        DiskName = info[i].PhoneVM.DiskName,
                        CopyText = piplineCommand,
                        Status = 2, // 发送状态
                        TaskId = $"{start}", // 索引
                    });
                    await Self.SendCommandToActiveClientsAsync(command, Self.newConnectionStates);
                }
                // start advances for every phone, including direct ones, so ids follow position:
                // start 10 with three phones gives ids 10, 11 and 12.
                start++;
            }
            return copys;       // 复制的内容
        }
        #endregion

        /// <summary>
        /// 获取视图大小，按视图模式和屏幕方向返回六项尺寸参数
        /// </summary>
        public (double width, double height, int fontSize, double bHeight, double bSize, double DiskNameWidth) GetItemViewSize(string viewMode)
        {
            // The tuple order is width, height, fontSize, bHeight, bSize, DiskNameWidth;
            // horizontal mode swaps width and height, and any unrecognized mode gets the largest
            // size, for example horizontal gives (356, 200, 12, 40, 30, 160).
            return viewMode switch
            {
                "小视图" => screenDirection == VScreenDirection.Vertical ? (124, 220, 12, 30, 20, 80) : (220, 124, 12, 30, 20, 160),
                "中视图" => screenDirection == VScreenDirection.Vertical ? (166, 295, 12, 35, 25, 160) : (295, 166, 12, 35, 25, 160),
                _ => screenDirection == VScreenDirection.Vertical ? (200, 356, 12, 40, 30, 160) : (356, 200, 12, 40, 30, 160),
            };
        }
    }
}

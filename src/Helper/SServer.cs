using TaldeVia.Manager;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace TaldeVia.Helper {

    class SServer {
        public delegate void MyEventHandler( string arg );
        public event MyEventHandler myevent;
        private Socket serverSocket;
        private Thread listenThread;
        private Thread threadReceive;
        /// <summary>
        /// The accept loop checks this before each Accept; close_Socket clears it.
        /// </summary>
        public bool isrun = true;
        /// <summary>
        /// Overwritten on every Accept, so replies go to the newest client.
        /// </summary>
        private Socket socket;


        public void StartServer() {
            IPAddress myIP = IPAddress.Parse("127.0.0.1");

            serverSocket = new Socket(AddressFamily.InterNetwork,
                SocketType.Stream, ProtocolType.Tcp);

            try {
                serverSocket.Bind(new IPEndPoint(myIP,30000));
                // Allows a backlog of one pending connection; accepted clients still run at the
                // same time on their own threads.
                serverSocket.Listen(1);

                listenThread = new Thread(ListenClientConnect);
                listenThread.Start();
                App.Instance.Log("start server.....");
            } catch(Exception e) {
                App.Instance.Log("监听异常:" + e.Message); ;
            }

        }

        /// <summary>
        /// 监听客户端的连接
        /// </summary>
        private void ListenClientConnect() {
            while(isrun) {
                try {
                    // Blocks until a client connects. Closing serverSocket makes this throw; the
                    // error is logged, and the loop then exits because isrun is false.
                    socket = serverSocket.Accept();
                    threadReceive = new Thread(Receive);
                    threadReceive.Start(socket);
                    App.Instance.Log("ListenClientConnect:" + socket.LocalEndPoint?.ToString());
                } catch(Exception er) {
                    App.Instance.Log(er.Message);
                }

            }
        }

        /// <summary>
        /// 接收客户端发来的消息
        /// </summary>
        /// <param name="socket"></param>
        private void Receive(object socket) {
            // Each client has its own frame buffer, and its decoder keeps a UTF-8 character split
            // across two reads until the rest arrives.
            RequestHandler request = new RequestHandler();
            Decoder decoder = Encoding.UTF8.GetDecoder();
            Socket myClient = (Socket)socket;
            try {
                while(true) {
                    byte[] byteRec = new byte[20000];
                    // Returns 0 when the client closes its end, which ends the loop. An exception
                    // also ends it, and finally closes the socket in both cases.
                    int rec = myClient.Receive(byteRec);
                    if(rec == 0) {
                        App.Instance.Log("receive fail: connection closed");
                        break;
                    }
                    char[] chars = new char[decoder.GetCharCount(byteRec, 0, rec)];
                    decoder.GetChars(byteRec, 0, rec, chars, 0);
                    var recStr = new string(chars);
                    // Can return zero, one or several messages, depending on how the bytes were
                    // split across reads.
                    var requests = request.GetActualString(recStr);

                    for(int i = 0; i < requests.Length; i++) {
                        this.myevent(requests[i]);
                    }


                    App.Instance.Log("Receive Data:" + recStr);

                }
            }
            catch(Exception er) {
                App.Instance.Log("receive fail:" + er.Message);
            }
            finally {
                myClient.Close();
            }

        }


        /// <summary>
        /// 发送消息到客户端
        /// </summary>
        /// <param name="strMsg"></param>
        public  void send_Data( String strMsg ) {
            try {
                if (socket != null) {
                    // The length is strMsg.Length in characters, which matches how GetActualString
                    // counts; for example "hi" becomes "[length=2]hi".
                    string frame = string.Format("[length={0}]{1}", strMsg.Length, strMsg);
                    byte[] data = Encoding.UTF8.GetBytes(frame);
                    int sendLength =  socket.Send(data);

                    App.Instance.Log("Send Data:" + strMsg + "\treturn:"+ sendLength);
                } else {
                    App.Instance.Log("socket = null:" + strMsg);
                }

            } catch{
                System.Diagnostics.Trace.WriteLine("server write fail...");
            }
        }

        /// <summary>
        /// 断开服务器
        /// </summary>
        public void close_Socket() {
            isrun = false;

            serverSocket.Close();
            listenThread?.Abort();
            if (threadReceive != null){
                threadReceive.Abort();

            }
        }
    }
}

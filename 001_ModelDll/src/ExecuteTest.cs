/*
 * Holds a fixed test plan and constant hardware settings. Init fills a thread-safe queue with four
 * tasks, each with a comma-separated parameter string, and must run before GetTask because the
 * queue is created only there. GetTask hands the tasks out one at a time in enqueue order, as the
 * enum's integer value, until the queue is empty. The other getters return constants: six
 * channels, no temperature sensor, no isolation ground, no cylinder, and two serial-port setups.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace ModelDll
{
        public class TaskConfig
        {
            public TaskType taskType;
            public string Params;
        }

        public class ExecuteTest
        {
            private ConcurrentQueue<TaskConfig> mTaskQueue;

            public void Init()
            {
                mTaskQueue = new ConcurrentQueue<TaskConfig>();

                // Enqueue order is the order GetTask returns them: ReadSn, Zero, Noise,
                // Communication.
                mTaskQueue.Enqueue(new TaskConfig
                {
                    taskType = TaskType.ReadSn,
                    Params = $"",
                });                
                mTaskQueue.Enqueue(new TaskConfig
                {
                    taskType = TaskType.Zero,
                    Params = $"20,900,1,3,3,10"
                });

                mTaskQueue.Enqueue(new TaskConfig
                {
                    taskType = TaskType.Noise,
                    Params = $"200,3,1"
                });

                mTaskQueue.Enqueue(new TaskConfig
                {
                    taskType = TaskType.Communication,
                    Params = $"2000,3,1,3,3,10"
                });

            }

            public bool GetIsUseTemperatureSensor()
            {
                return false;
            }

            public bool GetIsUseIsolationGND()
            {
                return false;
            }

            public bool GetIsUseCylinder()
            {
                return false;
            }

            public int GetChannelCount()
            {
                return 6;
            }

            public void GetCommunicateConfig(out List<string> ListParams)
            {
                ListParams = new List<string>();

                // Each string gives a port name, baud rate, parity, data bits and stop bits; the
                // second adds six more values.
                ListParams.Add($"SerialPort,Default,115200,None,8,1");
                ListParams.Add($"SerialPort,RS485_A10,460800,Even,8,1,10,10,10,10,10,10");
            }


            public void GetTask(out int taskIndex, out string Params)
            {
                // Once the queue is drained, callers get -1 and an empty string.
                taskIndex = -1;
                Params = "";

                if (mTaskQueue.Count > 0)
                {
                    mTaskQueue.TryDequeue(out var taskConfig);
                    // The integer is the enum position, so ReadSn gives 5 and Communication gives
                    // 7.
                    taskIndex = (int)taskConfig.taskType;
                    Params = taskConfig.Params;
                }
            }
        }
    public enum TaskType
    {
           /// <summary>
           /// Later members count up from 0, so reordering them changes the indices GetTask
           /// reports.
           /// </summary>
           Zero = 0,//清零
           Noise, // 噪音
           KeepLoad,//保载
           Intensify,//红蓝光老化
           Direction,//方向一致性
           ReadSn,//读条形码
           Temperature,//温度
           Communication,//通讯
    }
}

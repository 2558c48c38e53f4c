using System;
using System.Runtime.InteropServices;


namespace cshapforJakaAPI
{
    /// <summary>
    /// Runs one fixed sequence against the controller: connect, power on, enable, configure, move,
    /// then run a trajectory file. Each step relies on the ones before it.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Only the first four calls print their bool result. The later calls discard theirs, so
        /// the run continues whatever they return, but a failed inverse solution is not moved to.
        /// </summary>
        static void Main(string[] args)
        {
            //机械臂ip地址
            string ip = args.Length > 0 ? args[0] : "192.168.2.138";

            // 机械臂控制柜连接
            Console.WriteLine(jakaAPI.connectToServer((ip + "\0").ToCharArray()));
            // 机械臂上电
            Console.WriteLine(jakaAPI.power_on());
            // 机械臂使能
            Console.WriteLine(jakaAPI.enable_robot());

            // 设置机械臂速度
            Console.WriteLine(jakaAPI.setSpeedRatio(0.5));
            // 设置工具坐标系：沿Z方向平移94mm
            double[] tcpOffset = { 0, 0, 94, 0, 0, 0 };
            // The offset is {x, y, z, rx, ry, rz}, here 94 mm along Z only. It is stored under id
            // 1, and the selectTcp call below must use that same id to make it the active tool.
            jakaAPI.setTcp(tcpOffset, 1, "new\0".ToCharArray());
            // 选择工具坐标系
            jakaAPI.selectTcp(1);
            // 设置碰撞灵敏度
            jakaAPI.setCollisionLevel(3);

            // 关节运动
            double[] jointPos1 = { 93.27, 107.606, -49.993, 90, 87.879, -2.328 };
            // Moves to jointPos1 at speed 20. jointPos1 is reused below as the reference joint
            // state for the inverse solution and the file check, so it should match the pose the
            // arm has just reached.
            jakaAPI.jointMove(jointPos1, 20);
            // 目标笛卡尔位姿
            double[] endPos1 = { 284.30492, -659.8863, -107.42032, -176.96703, -2.1403952, 121.03663 };
            // 逆解
            double[] jointPos2 = { 1,1,1,1,1,1};
            // jointPos1 is the reference configuration for choosing a solution. The six solved
            // joint values are written into jointPos2 in place, replacing the placeholder ones.
            bool solved = jakaAPI.getInvJointPos(endPos1, jointPos1, jointPos2);
            // Reads exactly six entries, so jointPos2 must hold six joints.
            for (int i = 0; i < 6; i++)
                Console.WriteLine(jointPos2[i]);
            // Drives the arm to the computed solution, if one was found. The next step's file check
            // still uses jointPos1 as its reference, not this new pose.
            if (solved)
                jakaAPI.jointMove(jointPos2, 20);
         

            //读取文件内容（轨迹文件）
            var resStr = new System.Text.StringBuilder(1024);
            // The native side writes its text result into resStr, which must have room for all of it.
            jakaAPI.checkFileData("trajHelix_1\0".ToCharArray(), jointPos1, resStr);
            // Prints whatever text the native call wrote into the builder.
            Console.WriteLine(resStr);

            // 加载轨迹文件
            jakaAPI.loadDataFile("trajHelix_1\0".ToCharArray());
            // 运行轨迹文件
            jakaAPI.playProgram("trajHelix_1\0".ToCharArray());
            // 运行状态
            var rtnStr = new System.Text.StringBuilder(1024);
            // Queried right after playProgram, so it reports the status at the moment the program
            // starts, not after it finishes.
            jakaAPI.getProgramSts(rtnStr);
            // Prints the status text written by the native call.
            Console.WriteLine(rtnStr);


            // The program exits here without disabling or powering off the arm.
            Console.WriteLine("Hello World!");
        }

        // 引用jakaAPI.dll常用接口
        private class jakaAPI
        {

            // 速度比率
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool setSpeedRatio(double ratio);
            // 机械臂控制柜连接
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool connectToServer(char [] ip);
            // 机械臂上电
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool power_on();
            // 机械臂使能
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool enable_robot();
            // 加载轨迹文件
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool loadDataFile(char [] filePath);
            //  清除已加载的数据文件
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool unloadDataFile(char[] filePath);
            // 运行加载的轨迹文件
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool playProgram(char [] runFileName);
            // 生成轨迹文件
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool generateDataFile(char [] fileName, double [] userData, char [] type);
            //机械臂去使能
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool disable_robot();
            // 机械臂下电
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool power_off();
            // 机械臂报错清除，只用于HRI，不指使用
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool clearError();
            // 设置工具坐标系，并自动绑定
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool setTcp(double [] tcpOffset, int id, char [] tcpName);
            // 切换工具坐标系
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool selectTcp(int id);
            // 设置碰撞灵敏度
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool setCollisionLevel(int level);
            // 获取碰撞灵敏度
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int getCollisionLevel();
            // 笛卡尔空间直线运动函数
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool end_move(double [] endPos, double speed = 20.0f);
            // 机器人暂停移动
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool pause();
            // 机器人继续运动
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool resume();
            // 机器人停止运动（不可恢复）
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool stop();
            // 机器人碰撞检测
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool isCollision();
            // 关节运动（运动到目标位置的过程均为关节空间插值）
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool jointMove(double [] jointVal, double speed = 20.0f);
            // 逆解
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool getInvJointPos(double [] cartPos,double [] jointPos, double [] data);
            // 获取执行进度
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern double getProgramRate();
            // 读取文件内容（轨迹文件）
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void checkFileData(char [] filePath, double [] referJointPos, System.Text.StringBuilder result);
            // 返回程序运行状态值;
            [DllImport("jakaAPI.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void getProgramSts(System.Text.StringBuilder result);
        }
    }
}

/*
 * Uses a named system mutex to tell whether a login key is already held by another holder, with
 * the mutex handle kept by the caller through a ref parameter. IsLogin releases any earlier
 * handle, then tries to create and own the named mutex. UnLogin closes the handle. Kernel32 global
 * atom functions are also declared here.
 */
using System.Runtime.InteropServices;





namespace MicroLecturer.ViewModel

{
    public static class IsUserLogin

    {



        [DllImport("kernel32.dll")]

        public static extern uint GlobalAddAtom(string lpString);



        [DllImport("kernel32.dll")]

        public static extern uint GlobalFindAtom(string lpString);



        [DllImport("kernel32.dll")]

        public static extern uint GlobalDeleteAtom(uint nAtom);



        /// <summary>

        /// 利用互斥体判断用户是否登录

        /// </summary>

        /// <param name="userNameKey"></param>

        /// <returns>true 表示已经登录，false表示没有登录</returns>

        public static bool IsLogin(string userNameKey, ref System.Threading.Mutex mutex)

        {

            bool ret = false;



            if (mutex != null)

            {

                mutex.Close();

            }

            // ret comes back true only when this call created the named mutex and so owns it.
            mutex = new System.Threading.Mutex(true, userNameKey, out ret);



            // The name is already held elsewhere, so the handle is closed and swapped for an
            // unnamed mutex; the caller then keeps no claim on the name, and the method returns
            // true to mean "already logged in".
            if (!ret)

            {

                mutex.Close();
                mutex = new System.Threading.Mutex();



            }



            return !ret;

        }





        public static bool UnLogin(System.Threading.Mutex mutex)

        {

            // A null handle, a normal close and a close that throws all return true.
            if (mutex == null)

            {

                return true;

            }



            try

            {

                mutex.Close();

            }

            catch

            {

            }



            return true;

        }

    }

}

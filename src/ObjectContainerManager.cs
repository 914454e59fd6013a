/*
 * Holds one process-wide IObjectContainer, created lazily as a WindsorObjectContainer on the first
 * request; CastleFoundation takes its Windsor container from here.
 */
using System;

namespace JalviNo.Common
{
    public static class ObjectContainerManager
    {
        #region 公共方法

        public static IObjectContainer GetCurrentObjectContainer()
        {
            // Double-checked: the outer test skips the lock once the container exists, and the
            // inner test stops two threads that both saw null from each creating a container.
            if (_instanceObjectContainer == null)
            {
                lock (_lockObject)
                {
                    if (_instanceObjectContainer == null)
                    {
                        _instanceObjectContainer = CreateObjectContainer();
                    }
                }
            }

            return _instanceObjectContainer;
        }

        private static IObjectContainer CreateObjectContainer()
        {
            try
            {
                Type containerType = typeof(WindsorObjectContainer);

                var objectContainer = Activator.CreateInstance(containerType) as IObjectContainer;
                if (objectContainer == null)
                {
                    throw new Exception("无法实例化IOC对象容器:" + containerType.Name);
                }

                return objectContainer;
            }
            catch (Exception e)
            {
                // Activator wraps a constructor failure in TargetInvocationException, so the inner
                // exception is rethrown. Any other failure, including the failed cast above,
                // becomes the generic configuration error.
                if (e.InnerException != null)
                    throw e.InnerException;
                throw new Exception("IOC容器实例化错误，请检查配置文件是否正确");
            }
        }

        #endregion

        #region 私有字段

        private static IObjectContainer _instanceObjectContainer = null;
        private static Object _lockObject = new Object();

        #endregion
    }
}

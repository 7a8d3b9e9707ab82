namespace Courier.NET.engine
{
    using MelveLin.engine;
    using Courier.NET.GUI;
    using MelveLin.GUI;
    using MelveLin.util;

	/// <summary>
	/// Action list of the Courier engine; every action it creates is bound to this list.
	/// </summary>
	public class CourierActions : GenericArmActions
	{
		public CourierEngine Engine
		{
			get
			{
                // The cast holds only because the constructor stores a CourierEngine.
                return (CourierEngine)this.engine;
			}
		}

		/// <summary>
		/// Конструктор 
		/// </summary>
        public CourierActions(CourierEngine engine)
		{
            this.engine = engine;
		}

        /// <summary>Обновить состояние GUI (доступно действие или нет) - основано на "тэгах" действия, нужно "заточить"
        /// иерархию GUI-контролов так, чтобы по этим тэгам можно было получать необходимые объекты.
        /// </summary>
        public void updateGUI()
        {
            Engine.getGUI().GUIControls.updateActionState();
        }

        /// <summary>
        /// Each new action gets this list as its owner.
        /// </summary>
        protected override GenericArmAction createAction()
        {
            return new CourierAction(this);
        }

	}//class
}

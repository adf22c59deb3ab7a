// AppPayment2 imports this namespace but uses none of its members
namespace Guardian.PCL.ViewModels { }
